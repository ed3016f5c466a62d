/*
 * Loads every NPC definition from the ModData/NPCs JSON folder under the data path and creates one
 * named NPC per definition under the scene parent.
 */
using UnityEngine;
using System.Collections.Generic;

public class NPCSpawner : MonoBehaviour {
	public GameObject npcPrefab;
	private List<NPCData> npcs;

	// Use this for initialization
	void Start () {
		InstantiateNPCs();
	}

	public void InstantiateNPCs()
	{
		npcs = JSONParser.LoadJSONFiles<NPCData>(Application.dataPath + "/ModData/NPCs");

		foreach (NPCData npcData in npcs)
		{
			// Instantiate copies the prefab's component values, so each clone starts with the data
			// assigned just before it.
			npcPrefab.GetComponent<DialogueNPC>().npcData = npcData;
			GameObject currNPC = Instantiate(npcPrefab) as GameObject;
			currNPC.name = npcData.npcName;
			currNPC.transform.parent = SceneParent.InstanceTransform;
		}
	}
}
