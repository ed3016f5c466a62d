// Stand-in for the engine's legacy networking (NetworkView, NetworkViewID, Network.TestConnection, Network.player), written for this build: see README.
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace UnityEngine
{
	// This machine as the engine reports it: the first IPv4 address of a network interface that is up (the loopback address when none is).
	public struct NetworkPlayer
	{
		public string ipAddress => NetworkInterface.GetAllNetworkInterfaces()
			.Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
			.SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
			.Where(a => a.AddressFamily == AddressFamily.InterNetwork).Select(a => a.ToString()).DefaultIfEmpty("127.0.0.1").First();
	}

	public class NetworkView : Behaviour { }

	public struct NetworkViewID { }

	public enum ConnectionTesterStatus { Error = -2, Undetermined = -1 }

	public static class Network
	{
		// The connection test asks an outside facilitator server; none can be reached here, so it ends in an error.
		public static ConnectionTesterStatus TestConnection() { return ConnectionTesterStatus.Error; }
		public static NetworkPlayer player => new NetworkPlayer();
	}
}
