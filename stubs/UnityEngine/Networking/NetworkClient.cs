// Stand-in for UNET's NetworkClient, written for this build: see README. No sockets: only a client of the in-process server connects; the byte counters count what passes through it.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class NetworkClient
	{
		static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();
		int m_MsgsIn, m_BytesIn, m_MsgsOut, m_BytesOut;
		bool m_Local;

		public NetworkClient()
		{
			s_Clients.RemoveAll(c => c.connection == null || !c.connection.isConnected);
			s_Clients.Add(this);
		}

		public static List<NetworkClient> allClients => s_Clients;
		public static bool active => s_Clients.Exists(c => c.isConnected);
		public NetworkConnection connection { get; private set; }
		public bool isConnected => connection != null && connection.isConnected;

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

		// Nothing outside this process can be reached, so a connection to an address never opens.
		public void Connect(string serverIp, int serverPort)
		{
			connection = new NetworkConnection(0, serverIp);
			connection.Disconnect();
		}

		public void Disconnect()
		{
			if (connection != null) connection.Disconnect();
			if (m_Local) NetworkServer.RemoveLocalClient();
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
