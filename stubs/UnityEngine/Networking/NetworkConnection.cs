// Stand-in for UNET's NetworkConnection, written for this build: see README. A connection between a server and a client: the host's
// own client's has no socket; another game's goes over TCP on this machine. As UNET sends its buffered messages together, a frame's
// messages go as one batch (its length as 4 bytes, then each message as its length and bytes), read whole and without waiting.
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
	public class NetworkConnection
	{
		public int connectionId;
		public string address;
		public bool isConnected;
		public bool isReady;
		internal readonly Dictionary<short, NetworkIdentity> players = new Dictionary<short, NetworkIdentity>();
		readonly Socket m_Socket;
		readonly List<byte> m_In = new List<byte>();
		readonly List<byte> m_Out = new List<byte>();

		internal NetworkConnection(int connectionId, string address, Socket socket = null)
		{
			this.connectionId = connectionId;
			this.address = address;
			m_Socket = socket;
			isConnected = true;
			// A game that stops reading can hold a send up for five seconds at most; then the connection ends.
			if (socket != null) socket.SendTimeout = 5000;
		}

		internal bool isRemote => m_Socket != null;

		public void Disconnect()
		{
			Flush();
			isConnected = false;
			isReady = false;
			if (m_Socket != null) m_Socket.Close();
		}

		internal void Send(byte[] bytes)
		{
			if (!isConnected || m_Socket == null) return;
			m_Out.AddRange(BitConverter.GetBytes(bytes.Length));
			m_Out.AddRange(bytes);
		}

		// Once a frame: the messages sent since the last batch.
		internal void Flush()
		{
			if (!isConnected || m_Socket == null || m_Out.Count == 0) return;
			m_Out.InsertRange(0, BitConverter.GetBytes(m_Out.Count));
			byte[] batch = m_Out.ToArray();
			m_Out.Clear();
			try { m_Socket.Send(batch); }
			catch (SocketException) { Disconnect(); }
		}

		// The whole messages that have come in by now; a closed socket ends the connection.
		internal List<byte[]> Receive()
		{
			var messages = new List<byte[]>();
			if (!isConnected || m_Socket == null) return messages;
			try
			{
				if (m_Socket.Poll(0, SelectMode.SelectRead) && m_Socket.Available == 0) { Disconnect(); return messages; }
				if (m_Socket.Available > 0)
				{
					byte[] buffer = new byte[m_Socket.Available];
					int n = m_Socket.Receive(buffer);
					for (int i = 0; i < n; i++) m_In.Add(buffer[i]);
				}
			}
			catch (SocketException) { Disconnect(); return messages; }
			while (m_In.Count >= 4)
			{
				int length = BitConverter.ToInt32(m_In.GetRange(0, 4).ToArray(), 0);
				if (m_In.Count < 4 + length) break;
				for (int i = 4; i < 4 + length;)
				{
					int size = BitConverter.ToInt32(m_In.GetRange(i, 4).ToArray(), 0);
					messages.Add(m_In.GetRange(i + 4, size).ToArray());
					i += 4 + size;
				}
				m_In.RemoveRange(0, 4 + length);
			}
			return messages;
		}
	}
}
