// Stand-in for UNET's NetworkServer, written for this build: see README. The server runs in the host's process with the host's own
// (local) client; it listens on its port on this machine (127.0.0.1) for other games, whose messages it reads in the frame loop
// (NetworkManager's Update) and to which it sends its objects, sync vars, RPCs and scene changes as bytes.
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
	public sealed class NetworkServer
	{
		static uint s_NextNetId = 1;
		static bool s_Active, s_LocalClientActive;
		static TcpListener s_Listener;

		public static bool active => s_Active;
		public static bool localClientActive => s_LocalClientActive;
		// Connections of remote clients; the host's own client is not among them.
		public static List<NetworkConnection> connections { get; } = new List<NetworkConnection>();
		internal static NetworkConnection localConnection { get; private set; }

		internal static bool Listen(int port)
		{
			try
			{
				s_Listener = new TcpListener(IPAddress.Loopback, port);
				s_Listener.Start();
			}
			catch (SocketException e)
			{
				Debug.LogError("Server could not listen on port " + port + ": " + e.Message);
				s_Listener = null;
				return false;
			}
			s_Active = true;
			return true;
		}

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

		// Once a frame: takes the games that have connected and the messages that have come in.
		internal static void Update()
		{
			if (!s_Active) return;
			while (s_Listener.Pending())
			{
				NetworkConnection conn = new NetworkConnection(connections.Count + 1, "127.0.0.1", s_Listener.AcceptSocket());
				connections.Add(conn);
				if (NetworkManager.singleton != null) NetworkManager.singleton.OnServerConnect(conn);
			}
			foreach (NetworkConnection conn in connections.ToArray())
				foreach (byte[] message in conn.Receive()) HandleMessage(conn, message);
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
				case MsgType.Ready: SetReady(conn); break;
				case MsgType.LocalPlayerTransform:
					GameObject moved = ClientScene.FindLocalObject(reader.ReadNetworkId());
					if (moved != null && moved.GetComponent<NetworkIdentity>().connectionToClient == conn) moved.GetComponent<NetworkTransform>().SetFromClient(reader.ReadVector3());
					break;
				case MsgType.AddPlayer:
					SetReady(conn);
					if (NetworkManager.singleton != null) NetworkManager.singleton.OnServerAddPlayer(conn, reader.ReadInt16());
					break;
				case MsgType.LobbyReadyToBegin:
					if (NetworkManager.singleton is NetworkLobbyManager lobby) lobby.ServerReadyToBegin(conn, reader.ReadByte(), reader.ReadBoolean());
					break;
			}
		}

		// A client that has loaded the server's scene is ready: it gets every spawned object.
		static void SetReady(NetworkConnection conn)
		{
			conn.isReady = true;
			List<NetworkIdentity> spawned = new List<NetworkIdentity>(ClientScene.objects.Values);
			spawned.Sort((a, b) => a.netId.Value.CompareTo(b.netId.Value));
			foreach (NetworkIdentity identity in spawned) if (identity != null) SendSpawn(identity, conn);
		}

		// Sends a message to every ready remote client.
		internal static void SendToReady(byte[] bytes)
		{
			foreach (NetworkConnection conn in connections.ToArray())
				if (conn.isReady) conn.Send(bytes);
		}

		// The server changes scene: each remote client loads it and is not ready until it has.
		internal static void SendScene(string sceneName)
		{
			NetworkWriter writer = NewMessage(MsgType.Scene);
			writer.Write(sceneName);
			writer.FinishMessage();
			foreach (NetworkConnection conn in connections.ToArray())
			{
				conn.isReady = false;
				conn.Send(writer.ToArray());
			}
		}

		// Message: header, netId, asset id (or, for an object of the scene, its scene id), position, the client's authority and local
		// player, the object's state as OnSerialize writes it in full.
		static void SendSpawn(NetworkIdentity identity, NetworkConnection conn)
		{
			if (!conn.isRemote || !conn.isReady) return;
			NetworkWriter writer = NewMessage(MsgType.ObjectSpawn);
			writer.Write(identity.netId);
			writer.Write(identity.assetId);
			writer.Write(identity.assetId.IsValid() ? "" : identity.sceneId);
			writer.Write(identity.transform.position);
			writer.Write(identity.connectionToClient == conn);
			writer.Write(identity.PlayerOf == conn);
			foreach (NetworkBehaviour b in identity.GetComponents<NetworkBehaviour>()) b.OnSerialize(writer, true);
			writer.FinishMessage();
			conn.Send(writer.ToArray());
		}

		// Message: header, netId, and whether that client has the object as its local player and has authority over it.
		internal static void SendOwner(NetworkIdentity identity, NetworkConnection conn)
		{
			if (conn == null || !conn.isRemote || !conn.isReady || identity.netId.IsEmpty()) return;
			NetworkWriter writer = NewMessage(MsgType.Owner);
			writer.Write(identity.netId);
			writer.Write(identity.PlayerOf == conn);
			writer.Write(identity.connectionToClient == conn);
			writer.FinishMessage();
			conn.Send(writer.ToArray());
		}

		internal static void SendDestroy(NetworkInstanceId id)
		{
			NetworkWriter writer = NewMessage(MsgType.ObjectDestroy);
			writer.Write(id);
			writer.FinishMessage();
			SendToReady(writer.ToArray());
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
			foreach (NetworkConnection conn in connections.ToArray()) SendSpawn(identity, conn);
			return true;
		}

		// Spawns the scene's networked objects, enabling those the scene holds disabled (Spawn skips those already spawned). Objects
		// destroyed as the scene loaded (a duplicate singleton's) are gone by then in the engine, which spawns in a later frame.
		public static bool SpawnObjects()
		{
			if (!active) return false;
			foreach (GameObject g in Engine.gameObjects.ToArray())
			{
				NetworkIdentity identity = g.destroyed || g.isAsset ? null : g.GetComponent<NetworkIdentity>();
				if (identity != null && identity.sceneObject && identity.netId.IsEmpty() && !g.activeSelf && !Engine.DestroyPending(identity)) g.SetActive(true);
			}
			foreach (NetworkIdentity identity in Object.FindObjectsOfType<NetworkIdentity>())
			{
				if (identity.sceneObject && !Engine.DestroyPending(identity)) Spawn(identity.gameObject);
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
			// The owner first, so that a new player's spawn already tells its client that it is that client's player.
			conn.players[playerControllerId] = identity;
			identity.SetOwner(conn, playerControllerId);
			return Spawn(player);
		}

		public static void Shutdown()
		{
			foreach (NetworkConnection conn in connections) conn.Disconnect();
			connections.Clear();
			if (s_Listener != null) s_Listener.Stop();
			s_Listener = null;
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
