// Stand-in for UNET's NetworkClient, written for this build: see README. The host's own client is local (its messages are handed to
// the server in this process; the server's to it wait for its next update); a client of another game connects over TCP to a server on
// this machine (its address, or the loopback address) and its port, and reads what the server sends in the frame loop (NetworkManager's
// Update). An address that is not this machine's is not reached. The byte counters count what passes through the client.
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
	public class NetworkClient
	{
		static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();
		int m_MsgsIn, m_BytesIn, m_MsgsOut, m_BytesOut;
		bool m_Local;
		// The scene the server changed to, and the frame it said so; the client is ready again once the scene has loaded.
		string m_Scene;
		int m_SceneFrame;
		// The host's own client: the server's messages to it, handled on its next update (those they send wait for the one after).
		List<byte[]> m_LocalIn = new List<byte[]>();

		public NetworkClient()
		{
			s_Clients.RemoveAll(c => c.connection == null || !c.connection.isConnected);
			s_Clients.Add(this);
		}

		public static List<NetworkClient> allClients => s_Clients;
		public static bool active => s_Clients.Exists(c => c.isConnected);
		public NetworkConnection connection { get; private set; }
		public bool isConnected => connection != null && connection.isConnected;

		// The connected client of this game: the host's own, or the one that joined another game.
		internal static NetworkClient Current => s_Clients.Find(c => c.isConnected);
		internal static NetworkClient LocalClient => s_Clients.Find(c => c.m_Local && c.isConnected);

		// Engine.Reset: a fresh process has no clients.
		internal static void ResetState()
		{
			foreach (NetworkClient c in s_Clients) c.connection?.Disconnect();
			s_Clients.Clear();
		}

		internal static NetworkClient ConnectLocalServer()
		{
			NetworkClient client = new NetworkClient { m_Local = true };
			client.connection = new NetworkConnection(0, "localServer");
			NetworkServer.AddLocalClient();
			return client;
		}

		// Only a server on this machine can be reached; once connected, the client asks the server for its player.
		public void Connect(string serverIp, int serverPort)
		{
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				if (!IsThisMachine(serverIp)) throw new SocketException((int)SocketError.HostUnreachable);
				socket.Connect(IPAddress.Loopback, serverPort);
			}
			catch (SocketException e)
			{
				Debug.LogError("Could not connect to " + serverIp + ":" + serverPort + ": " + e.Message);
				socket.Close();
				connection = new NetworkConnection(0, serverIp);
				connection.Disconnect();
				return;
			}
			connection = new NetworkConnection(1, serverIp, socket);
			NetworkWriter writer = NetworkServer.NewMessage(MsgType.AddPlayer);
			writer.Write((short)0);
			Send(writer);
		}

		static bool IsThisMachine(string address)
		{
			if (address == "localhost" || address == Network.player.ipAddress) return true;
			return IPAddress.TryParse(address ?? "", out IPAddress ip) && IPAddress.IsLoopback(ip);
		}

		public void Disconnect()
		{
			if (connection != null) connection.Disconnect();
			if (m_Local) NetworkServer.RemoveLocalClient();
		}

		// A message from this client to the server, as bytes.
		internal void Send(NetworkWriter writer)
		{
			writer.FinishMessage();
			byte[] bytes = writer.ToArray();
			CountOut(bytes.Length);
			if (!isConnected) return;
			if (m_Local) NetworkServer.HandleMessage(NetworkServer.localConnection, bytes);
			else connection.Send(bytes);
		}

		// Once a frame: the messages the server has sent; a connection that has ended tells the manager, unless the game stopped this
		// client itself (in a message's handling), as the engine's stopped client is shut down and reports nothing.
		internal void Update()
		{
			if (m_Local)
			{
				List<byte[]> messages = m_LocalIn;
				m_LocalIn = new List<byte[]>();
				foreach (byte[] message in messages) Receive(message);
			}
			if (m_Local || connection == null) return;
			bool wasConnected = connection.isConnected;
			foreach (byte[] message in connection.Receive()) Receive(message);
			if (wasConnected && !connection.isConnected && NetworkManager.singleton != null && NetworkManager.singleton.client == this) NetworkManager.singleton.OnClientDisconnect(connection);
			if (m_Scene != null && Time.frameCount > m_SceneFrame && SceneManagement.SceneManager.GetActiveScene().name == m_Scene)
			{
				m_Scene = null;
				Send(NetworkServer.NewMessage(MsgType.Ready));
				if (NetworkManager.singleton != null) NetworkManager.singleton.OnClientSceneChanged(connection);
			}
		}

		// A message from the server to this client.
		void Receive(byte[] bytes)
		{
			CountIn(bytes.Length);
			NetworkReader reader = new NetworkReader(bytes);
			reader.ReadUInt16();
			switch (reader.ReadInt16())
			{
				case MsgType.ObjectSpawn: ClientScene.OnObjectSpawn(reader); break;
				case MsgType.ObjectDestroy: ClientScene.OnObjectDestroy(reader); break;
				case MsgType.Owner: ClientScene.OnOwner(reader); break;
				case MsgType.UpdateVars: ClientScene.OnUpdateVars(reader); break;
				case MsgType.Rpc: NetworkBehaviour.DeliverRpc(bytes); break;
				case MsgType.SyncList: NetworkBehaviour.DeliverSyncList(bytes); break;
				case MsgType.Scene:
					m_Scene = reader.ReadString();
					m_SceneFrame = Time.frameCount;
					SceneManagement.SceneManager.LoadScene(m_Scene);
					break;
			}
		}

		internal void QueueLocal(byte[] bytes) { m_LocalIn.Add(bytes); }

		internal void CountIn(int bytes) { m_MsgsIn++; m_BytesIn += bytes; }
		internal void CountOut(int bytes) { m_MsgsOut++; m_BytesOut += bytes; }

		public void GetStatsIn(out int numMsgs, out int numBytes)
		{
			numMsgs = m_MsgsIn;
			numBytes = m_BytesIn;
		}

		public void GetStatsOut(out int numMsgs, out int numBufferedMsgs, out int numBytes, out int lastBufferedPerSecond)
		{
			numMsgs = m_MsgsOut;
			numBufferedMsgs = 0;
			numBytes = m_BytesOut;
			lastBufferedPerSecond = 0;
		}
	}
}
