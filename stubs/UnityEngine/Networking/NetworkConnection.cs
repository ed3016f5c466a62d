// Stand-in for UNET's NetworkConnection, written for this build: see README. The connections between the loopback host's server and the clients in this process.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class NetworkConnection
	{
		public int connectionId;
		public string address;
		public bool isConnected;
		public bool isReady;
		internal NetworkClient peer;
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
