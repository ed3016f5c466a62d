// Stand-in for UNET's ClientScene, written for this build: see README. The table of spawned objects (on the host shared by the server
// and its own client) and of registered prefabs; a remote client builds the server's objects from their spawn messages.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class ClientScene
	{
		public static readonly Dictionary<NetworkInstanceId, NetworkIdentity> objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
		public static readonly Dictionary<NetworkHash128, GameObject> prefabs = new Dictionary<NetworkHash128, GameObject>();

		public static GameObject FindLocalObject(NetworkInstanceId netId)
		{
			return objects.TryGetValue(netId, out NetworkIdentity identity) && identity != null ? identity.gameObject : null;
		}

		// The editor gives each prefab a GUID; prefabs made in code get one from their name when first registered.
		public static void RegisterPrefab(GameObject prefab)
		{
			NetworkIdentity identity = prefab != null ? prefab.GetComponent<NetworkIdentity>() : null;
			if (identity == null) { Debug.LogError("Could not register prefab " + (prefab != null ? prefab.name : "null") + ": it has no NetworkIdentity."); return; }
			if (!identity.assetId.IsValid()) identity.SetAssetId(NetworkHash128.FromName(prefab.name));
			prefabs[identity.assetId] = prefab;
		}

		// A spawn message (see NetworkServer.SendSpawn): an object already here takes the new state; otherwise a registered prefab is
		// made, or the scene's own unspawned object with that scene id is enabled.
		internal static void OnObjectSpawn(NetworkReader reader)
		{
			NetworkInstanceId id = reader.ReadNetworkId();
			NetworkHash128 assetId = reader.ReadNetworkHash128();
			string sceneId = reader.ReadString();
			Vector3 position = reader.ReadVector3();
			bool authority = reader.ReadBoolean();
			bool localPlayer = reader.ReadBoolean();
			GameObject go = FindLocalObject(id);
			if (go == null && assetId.IsValid())
			{
				if (!prefabs.TryGetValue(assetId, out GameObject prefab)) { Debug.LogError("Failed to spawn server object, did you forget to add it to the NetworkManager? assetId=" + assetId + " netId=" + id); return; }
				go = (GameObject)Object.Instantiate(prefab, position, Quaternion.identity);
			}
			else if (go == null)
			{
				foreach (GameObject g in Engine.gameObjects.ToArray())
				{
					NetworkIdentity candidate = g.destroyed || g.isAsset ? null : g.GetComponent<NetworkIdentity>();
					if (candidate != null && candidate.sceneObject && candidate.netId.IsEmpty() && candidate.sceneId == sceneId) { go = g; break; }
				}
				if (go == null) { Debug.LogError("Spawn scene object not found for " + sceneId + " netId=" + id); return; }
			}
			go.GetComponent<NetworkIdentity>().OnClientSpawn(id, authority, localPlayer, reader);
		}

		internal static void OnObjectDestroy(NetworkReader reader)
		{
			GameObject go = FindLocalObject(reader.ReadNetworkId());
			if (go != null) Object.Destroy(go);
		}

		internal static void OnOwner(NetworkReader reader)
		{
			GameObject go = FindLocalObject(reader.ReadNetworkId());
			if (go != null) go.GetComponent<NetworkIdentity>().SetClientOwner(reader.ReadBoolean(), reader.ReadBoolean());
		}

		internal static void OnUpdateVars(NetworkReader reader)
		{
			GameObject go = FindLocalObject(reader.ReadNetworkId());
			if (go == null) return;
			foreach (NetworkBehaviour b in go.GetComponents<NetworkBehaviour>()) b.OnDeserialize(reader, false);
		}
	}
}
