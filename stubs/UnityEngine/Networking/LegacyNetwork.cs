// Stand-in for the engine's legacy networking (NetworkView, NetworkViewID, Network.TestConnection), written for this build: see README.
namespace UnityEngine
{
	public class NetworkView : Behaviour { }

	public struct NetworkViewID { }

	public enum ConnectionTesterStatus { Error = -2, Undetermined = -1 }

	public static class Network
	{
		// The connection test asks an outside facilitator server; none can be reached here, so it ends in an error.
		public static ConnectionTesterStatus TestConnection() { return ConnectionTesterStatus.Error; }
	}
}
