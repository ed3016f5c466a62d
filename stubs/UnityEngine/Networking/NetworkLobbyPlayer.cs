// Stand-in for UNET's NetworkLobbyPlayer, written for this build: see README. Its client tells the server, as a message, that it is ready.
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
			NetworkClient client = NetworkClient.acting ?? NetworkClient.LocalClient;
			if (client == null) return;
			NetworkWriter writer = NetworkServer.NewMessage(MsgType.LobbyReadyToBegin);
			writer.Write(slot);
			writer.Write(true);
			client.Send(writer);
		}
	}
}
