/*
 * Hands each scene object to the offline game's activation list and, once sync finishes, settles
 * its role on the network: without a sync session it starts locally, a pure client discards its
 * own scene copy in favour of the server-spawned one, and the server replaces the scene copy with
 * a spawned instance of the linked prefab.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(NetworkIdentity))]
[DisallowMultipleComponent]
public class NetworkedObject : MonoBehaviour {
	public bool hasPrefabReference = false;
	public PrefabConnection prefabReference;
	
	private void Awake()
	{
		if(GameManager.Instance)
		{
			GameManager.Instance.GetComponent<OfflineGame>().AddObject(gameObject);
		}
		if(GameSync.instance != null && hasPrefabReference)
		{
			if(prefabReference == null || prefabReference.GetPrefab() == null)
			{
				Debug.LogError(gameObject.name + " is a NetworkedObject but has no prefab connection!");
			}
		}
	}
	
	IEnumerator Start()
	{
		if(!hasPrefabReference)
		{
			yield break;
		}
		
		// Every path below waits until GameManager.waitingForSync is false, checked once per
		// frame.
		while(GameManager.waitingForSync) 
		{
			yield return null;
		}
		
		NetworkIdentity netId = GetComponent<NetworkIdentity>();
		
		if(GameSync.instance == null || netId == null)
		{
			BroadcastMessage("ServerStart", SendMessageOptions.DontRequireReceiver);
			yield break;
		}
		
		Transform sceneParent = SceneParent.InstanceTransform;
		
		if(GameSync.IsClient() && !GameSync.IsServer())
		{
			// A NetworkIdentity not marked as client here is the local scene copy rather than a
			// server spawn, so it is removed and its prefab registered for spawning.
			if(!netId.isClient)
			{
				Debug.Log("Destroyed local copy of "+gameObject.name);
				Destroy(gameObject);
				ClientScene.RegisterPrefab(gameObject);
				if(prefabReference.GetPrefab().GetComponent<NetworkIdentity>() != null)
				{
					ClientScene.RegisterPrefab(prefabReference.GetPrefab());
				}
			}
			else
			{
				Debug.Log("This is a copy of "+gameObject.name+" spawned by the server!");
				transform.SetParent(GameSync.instance.spawnedObjectsHolder);
				BroadcastMessage("ClientStart", SendMessageOptions.DontRequireReceiver);
			}
		}
		else if(GameSync.IsServer() && netId != null)
		{
			// The -spawned suffix marks instances made by this branch, so when their own Start
			// runs they take the else path instead of spawning again.
			if(!gameObject.name.Contains("-spawned"))
			{
				if(prefabReference == null)
				{
					Debug.LogError("Missing prefabReference for "+gameObject.name+", couldn't spawn");
					yield break;
				}
				Debug.Log("Instantiating "+prefabReference.GetPrefab().name);
				GameObject newObj = Instantiate(prefabReference.GetPrefab(),transform.position,transform.rotation) as GameObject;
				newObj.transform.SetParent(GameSync.instance.spawnedObjectsHolder);
				newObj.name+="-spawned";
				
				//copy references
				SmashableObject so = newObj.GetComponent<SmashableObject>();
				// Only one of these copy steps applies, checked in this order; the LootSlider
				// check looks at the original object, not the new one.
				if(so != null)
				{
					so.particleEffectObject = GetComponent<SmashableObject>().particleEffectObject;
					so.lootTable = GetComponent<SmashableObject>().lootTable;
				}
				else if(newObj.GetComponent<TeleportToSpawnPoint>() != null) //tp to spawn points
				{
					newObj.GetComponent<TeleportToSpawnPoint>().SetSpawnPoint(GetComponent<TeleportToSpawnPoint>().spawnPoint);
				}
				else if(GetComponent<LootSlider>() != null) //loot sliders
				{
					newObj.AddComponent<LootSlider>();
				}
				
				if(newObj.GetComponent<NetworkIdentity>() != null)
				{
					GameSync.instance.AddObjectToSpawnList(newObj);
				}
				
				yield return new WaitForSeconds(0.2f);
				Destroy(gameObject);
			}
			else {
				transform.SetParent(GameSync.instance.spawnedObjectsHolder);
				BroadcastMessage("ServerStart", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
