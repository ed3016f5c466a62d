// Stand-in for UNET's NetworkLobbyPlayer, written for this build: see README.
namespace UnityEngine.Networking
{
	public class NetworkLobbyPlayer : NetworkBehaviour
	{
		public byte slot;

		public override void OnStartClient() { OnClientEnterLobby(); }

		public virtual void OnClientEnterLobby() { }
	}
}
