// On an interior chunk: the door that leads back out and the point where the party arrives inside.
using UnityEngine;

public class InteriorChunkSpawnManager : MonoBehaviour
{
	public TeleportToSpawnPoint teleportToSpawnPoint;
	public Transform spawnPoint;
}
