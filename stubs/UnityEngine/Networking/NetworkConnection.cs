// Stand-in for UNET's NetworkConnection, written for this build: see README. Only the in-process connection between the loopback host's server and client exists.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class NetworkConnection
	{
		public int connectionId;
		public string address;
		public bool isConnected;
		public bool isReady;
		internal readonly Dictionary<short, NetworkIdentity> players = new Dictionary<short, NetworkIdentity>();

		internal NetworkConnection(int connectionId, string address)
		{
			this.connectionId = connectionId;
			this.address = address;
			isConnected = true;
		}

		public void Disconnect() { isConnected = false; isReady = false; }
	}
}
