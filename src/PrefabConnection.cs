using UnityEngine;

// Links a placed instance to the prefab it was made from.
public class PrefabConnection : MonoBehaviour
{
	public GameObject prefab;

	public GameObject GetPrefab()
	{
		return prefab;
	}
}
