// Stand-in for UNET's NetworkServer, written for this build: see README. A loopback host: the server runs in this process and its only client is the local one.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public sealed class NetworkServer
	{
		static uint s_NextNetId = 1;

		public static bool active { get; private set; }
		public static bool localClientActive { get; private set; }
		// Connections of remote clients; the host's own client is not among them.
		public static List<NetworkConnection> connections { get; } = new List<NetworkConnection>();
		internal static NetworkConnection localConnection { get; private set; }

		internal static void Listen() { active = true; }

		internal static void AddLocalClient()
		{
			localConnection = new NetworkConnection(0, "localClient");
			localClientActive = active;
		}

		internal static void RemoveLocalClient()
		{
			if (localConnection != null) localConnection.Disconnect();
			localClientActive = false;
		}

		public static bool Spawn(GameObject obj)
		{
			if (!active) { Debug.LogError("Spawn: NetworkServer is not active. Cannot spawn objects without an active server."); return false; }
			NetworkIdentity identity = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
			if (identity == null) { Debug.LogError("Spawn: " + (obj != null ? obj.name : "null") + " has no NetworkIdentity."); return false; }
			if (!identity.netId.IsEmpty() && ClientScene.objects.TryGetValue(identity.netId, out NetworkIdentity known) && ReferenceEquals(known, identity)) return true;
			NetworkInstanceId id = new NetworkInstanceId(s_NextNetId++);
			ClientScene.objects[id] = identity;
			identity.OnSpawn(id, localClientActive);
			return true;
		}

		// Spawns the scene's networked objects (Spawn skips those already spawned).
		public static bool SpawnObjects()
		{
			if (!active) return false;
			foreach (NetworkIdentity identity in Object.FindObjectsOfType<NetworkIdentity>())
			{
				Spawn(identity.gameObject);
			}
			return true;
		}

		public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
		{
			return ReplacePlayerForConnection(conn, player, playerControllerId);
		}

		public static bool ReplacePlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
		{
			NetworkIdentity identity = player != null ? player.GetComponent<NetworkIdentity>() : null;
			if (conn == null || identity == null) { Debug.LogError("ReplacePlayerForConnection: needs a connection and a player with a NetworkIdentity."); return false; }
			if (conn.players.TryGetValue(playerControllerId, out NetworkIdentity old) && old != null && old != identity) old.ClearOwner();
			if (!Spawn(player)) return false;
			conn.players[playerControllerId] = identity;
			identity.SetOwner(conn, playerControllerId);
			return true;
		}

		public static void Shutdown()
		{
			foreach (NetworkConnection conn in connections) conn.Disconnect();
			connections.Clear();
			RemoveLocalClient();
			localConnection = null;
			active = false;
		}

		public static void Reset()
		{
			Shutdown();
			ClientScene.objects.Clear();
		}
	}
}
