// Stand-in for UNET's NetworkLobbyPlayer, written for this build: see README.
namespace UnityEngine.Networking
{
	public class NetworkLobbyPlayer : NetworkBehaviour
	{
		public byte slot;
		public bool readyToBegin;

		public override void OnStartClient() { OnClientEnterLobby(); }

		public virtual void OnClientEnterLobby() { }

		public void SendReadyToBeginMessage()
		{
			readyToBegin = true;
			NetworkLobbyManager lobby = NetworkManager.singleton as NetworkLobbyManager;
			if (lobby != null && NetworkServer.active) lobby.CheckReadyToBegin();
		}
	}
}
