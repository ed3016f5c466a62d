// On a chunk with an entrance: queues its interior chunk so the map generator builds it off-map and links the two doors.
using System.Collections.Generic;
using UnityEngine;

public class CreateInteriorAndLink : MonoBehaviour
{
	public class LinkedInteriorInfo
	{
		public GameObject chunkObject;
		public Transform returnSpawnTransform;
		public TeleportToSpawnPoint originalTeleporter;
	}

	public static List<LinkedInteriorInfo> linkedInteriorsToCreate = new List<LinkedInteriorInfo>();

	public GameObject interiorChunk;
	// Where the party comes out when leaving the interior.
	public Transform returnSpawnPoint;
	public TeleportToSpawnPoint entranceTeleporter;

	void Awake()
	{
		if (interiorChunk == null || entranceTeleporter == null)
			return;
		LinkedInteriorInfo info = new LinkedInteriorInfo();
		info.chunkObject = interiorChunk;
		info.returnSpawnTransform = returnSpawnPoint != null ? returnSpawnPoint : transform;
		info.originalTeleporter = entranceTeleporter;
		linkedInteriorsToCreate.Add(info);
	}
}
