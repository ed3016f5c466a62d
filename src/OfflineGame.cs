/*
 * Collects objects to activate later and, each frame, keeps the cooking manager's object active.
 */
using System.Collections.Generic;
using UnityEngine;

public class OfflineGame : MonoBehaviour {
	public bool canAddObjects = false;
	[HideInInspector]
	public List<GameObject> enabledObjects = new List<GameObject>();
	public GameObject potPrefab;
	
	public void AddObject(GameObject obj)
	{
		if(obj != null)
		{
			enabledObjects.Add(obj);
		}
	}
	/// <summary>
	/// Skips entries destroyed since they were added, then empties the list so a later call
	/// activates only newly added objects.
	/// </summary>
	public void EnableObjects()
	{
		canAddObjects = false;
		foreach(GameObject obj in enabledObjects)
		{
			if(obj != null)
			{
				obj.SetActive(true);
			}
		}
		enabledObjects.Clear();
	}
	
	private void Start()
	{
	}
	
	private void Update()
	{
		if(CookingManager.Instance && !CookingManager.Instance.gameObject.activeSelf)
		{
			CookingManager.Instance.gameObject.SetActive(true);
		}
	}
}
