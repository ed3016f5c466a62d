// A chunk to place at a set fraction along a path (0 = start, 1 = end).
using UnityEngine;

public class ChunkSortInfo
{
	public GameObject chunkObject;
	public float pointToPosition;

	public ChunkSortInfo(GameObject chunkObject, float pointToPosition)
	{
		this.chunkObject = chunkObject;
		this.pointToPosition = pointToPosition;
	}
}
