// Stand-in for UNET's NetworkClient, written for this build: see README. No sockets: a client connects only to the server running
// in this process (the host's own client, or a second peer that connects to this machine's address); the byte counters count what
// passes through it. What the server sends to a peer reaches the handlers registered on that peer's client as bytes.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

	public class NetworkMessage
	{
		public short msgType;
		public NetworkConnection conn;
		public NetworkReader reader;
	}

	public class NetworkClient
	{
		static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();
		int m_MsgsIn, m_BytesIn, m_MsgsOut, m_BytesOut;
		bool m_Local;
		readonly Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();

		// The peer whose process the running code stands for (see Act); null while the host's code runs.
		internal static NetworkClient acting;

		// The peer in whose process (see Act) this client was made; null for the host's.
		readonly NetworkClient m_Process = acting;

		public NetworkClient()
		{
			s_Clients.RemoveAll(c => c.connection == null || !c.connection.isConnected);
			s_Clients.Add(this);
		}

		// A peer's process has only its own clients.
		public static List<NetworkClient> allClients => acting == null ? s_Clients : s_Clients.FindAll(c => c == acting || c.m_Process == acting);
		public static bool active => s_Clients.Exists(c => c.isConnected);
		public NetworkConnection connection { get; private set; }
		public bool isConnected => connection != null && connection.isConnected;

		internal static NetworkClient LocalClient => s_Clients.Find(c => c.m_Local && c.isConnected);

		// Engine.Reset: a fresh process has no clients.
		internal static void ResetState()
		{
			foreach (NetworkClient c in s_Clients) c.connection?.Disconnect();
			s_Clients.Clear();
			acting = null;
		}

		internal static NetworkClient ConnectLocalServer()
		{
			NetworkClient client = new NetworkClient { m_Local = true };
			client.connection = new NetworkConnection(0, "localServer");
			NetworkServer.AddLocalClient();
			return client;
		}

		// Only a server running in this process can be reached, at this machine's address and the port it listens on; the
		// peer's connection then asks the server for its player, as a connected client does.
		public void Connect(string serverIp, int serverPort)
		{
			connection = NetworkServer.AcceptRemote(this, serverIp, serverPort);
			if (connection == null) { connection = new NetworkConnection(0, serverIp); connection.Disconnect(); return; }
			NetworkWriter writer = NetworkServer.NewMessage(MsgType.AddPlayer);
			writer.Write((short)0);
			Send(writer);
		}

		public void Disconnect()
		{
			if (connection != null) connection.Disconnect();
			if (m_Local) NetworkServer.RemoveLocalClient();
		}

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { m_Handlers[msgType] = handler; }

		// Runs code as this peer's own process would: there it is no server, its own player is the local player, and the coroutines
		// it starts go on running there.
		public void Act(Action action)
		{
			NetworkClient before = acting;
			acting = this;
			try { action(); } finally { acting = before; }
		}

		// A message from this client to the server, as bytes.
		internal void Send(NetworkWriter writer)
		{
			writer.FinishMessage();
			byte[] bytes = writer.ToArray();
			CountOut(bytes.Length);
			if (!isConnected) return;
			NetworkClient before = acting;
			acting = null;
			try { NetworkServer.HandleMessage(m_Local ? NetworkServer.localConnection : connection, bytes); } finally { acting = before; }
		}

		// A message from the server to this peer.
		internal void Receive(byte[] bytes)
		{
			CountIn(bytes.Length);
			NetworkReader reader = new NetworkReader(bytes);
			reader.ReadUInt16();
			short msgType = reader.ReadInt16();
			if (m_Handlers.TryGetValue(msgType, out NetworkMessageDelegate handler)) handler(new NetworkMessage { msgType = msgType, conn = connection, reader = reader });
		}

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
