// Stand-in for UNET's ClientScene, written for this build: see README. Server and client share one process, so they share one table of spawned objects.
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
	}
}
