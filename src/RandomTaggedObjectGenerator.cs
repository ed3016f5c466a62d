// Placeholder in a chunk that becomes a random prefab among those whose tags start with its tag search.
using UnityEngine;

public class RandomTaggedObjectGenerator : MonoBehaviour
{
	public string tagSearch = "";

	public GameObject GetRndObject()
	{
		GameObject prefab = TagsInfo.GetRandomGameobjectFromList(TagsInfo.GetObjectsWithTagStartingWith(tagSearch, true));
		if (prefab == null)
			return null;
		GameObject obj = Instantiate(prefab, transform.position, Quaternion.identity);
		obj.transform.parent = transform;
		return obj;
	}
}
