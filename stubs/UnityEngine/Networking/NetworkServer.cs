// Stand-in for UNET's NetworkServer, written for this build: see README. A loopback host: the server runs in this process with the
// local client; a second peer in this process may connect to this machine's address, and what the server sends it goes as bytes.
using System.Collections.Generic;
using System.Net;

namespace UnityEngine.Networking
{
	public sealed class NetworkServer
	{
		static uint s_NextNetId = 1;
		static bool s_Active, s_LocalClientActive;
		static int s_Port;

		// In a peer's own process (NetworkClient.Act) no server runs.
		public static bool active => s_Active && NetworkClient.acting == null;
		public static bool localClientActive => s_LocalClientActive && NetworkClient.acting == null;
		// Connections of remote clients; the host's own client is not among them.
		public static List<NetworkConnection> connections { get; } = new List<NetworkConnection>();
		internal static NetworkConnection localConnection { get; private set; }

		internal static void Listen(int port) { s_Active = true; s_Port = port; }

		internal static void AddLocalClient()
		{
			localConnection = new NetworkConnection(0, "localClient");
			s_LocalClientActive = s_Active;
		}

		internal static void RemoveLocalClient()
		{
			if (localConnection != null) localConnection.Disconnect();
			s_LocalClientActive = false;
		}

		// A peer's connection opens when it asks for the port this server listens on at this machine's address.
		internal static NetworkConnection AcceptRemote(NetworkClient peer, string address, int port)
		{
			if (!s_Active || port != s_Port || !IsThisMachine(address)) return null;
			NetworkConnection conn = new NetworkConnection(connections.Count + 1, address) { peer = peer };
			connections.Add(conn);
			if (NetworkManager.singleton != null) NetworkManager.singleton.OnServerConnect(conn);
			return conn;
		}

		static bool IsThisMachine(string address)
		{
			if (address == "localhost" || address == Network.player.ipAddress) return true;
			return IPAddress.TryParse(address ?? "", out IPAddress ip) && IPAddress.IsLoopback(ip);
		}

		internal static NetworkWriter NewMessage(short msgType)
		{
			NetworkWriter writer = new NetworkWriter();
			writer.Write((short)0);
			writer.Write(msgType);
			return writer;
		}

		// A message a client sent to this server.
		internal static void HandleMessage(NetworkConnection conn, byte[] bytes)
		{
			if (!active || conn == null || !conn.isConnected) return;
			NetworkReader reader = new NetworkReader(bytes);
			reader.ReadUInt16();
			switch (reader.ReadInt16())
			{
				case MsgType.Command: NetworkBehaviour.DeliverCommand(bytes); break;
				case MsgType.AddPlayer:
					conn.isReady = true;
					foreach (NetworkIdentity identity in new List<NetworkIdentity>(ClientScene.objects.Values)) if (identity != null) SendSpawn(identity, conn);
					if (NetworkManager.singleton != null) NetworkManager.singleton.OnServerAddPlayer(conn, reader.ReadInt16());
					break;
				case MsgType.LobbyReadyToBegin:
					if (NetworkManager.singleton is NetworkLobbyManager lobby) lobby.ServerReadyToBegin(conn, reader.ReadByte(), reader.ReadBoolean());
					break;
			}
		}

		// Sends a message to every ready peer.
		internal static void SendToReady(byte[] bytes)
		{
			foreach (NetworkConnection conn in connections.ToArray())
				if (conn.isConnected && conn.isReady && conn.peer != null) conn.peer.Receive(bytes);
		}

		// Message: header, netId, asset id, position, the object's state as OnSerialize writes it in full.
		static void SendSpawn(NetworkIdentity identity, NetworkConnection conn)
		{
			if (conn.peer == null || !conn.isReady) return;
			NetworkWriter writer = NewMessage(MsgType.ObjectSpawn);
			writer.Write(identity.netId);
			writer.Write(identity.assetId);
			writer.Write(identity.transform.position);
			foreach (NetworkBehaviour b in identity.GetComponents<NetworkBehaviour>()) b.OnSerialize(writer, true);
			writer.FinishMessage();
			conn.peer.Receive(writer.ToArray());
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
			foreach (NetworkConnection conn in connections.ToArray()) if (conn.isConnected) SendSpawn(identity, conn);
			return true;
		}

		// Spawns the scene's networked objects, enabling those the scene holds disabled (Spawn skips those already spawned).
		public static bool SpawnObjects()
		{
			if (!active) return false;
			foreach (GameObject g in Engine.gameObjects.ToArray())
			{
				NetworkIdentity identity = g.destroyed || g.isAsset ? null : g.GetComponent<NetworkIdentity>();
				if (identity != null && identity.sceneObject && identity.netId.IsEmpty() && !g.activeSelf) g.SetActive(true);
			}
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
			s_Active = false;
		}

		public static void Reset()
		{
			Shutdown();
			ClientScene.objects.Clear();
		}
	}
}
