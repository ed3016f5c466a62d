// Tag added once to each world-map modifier icon that has been given a sprite.
using UnityEngine;

public class WorldMapIconRefresh : MonoBehaviour
{
}
