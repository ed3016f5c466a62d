// Stand-in for UNET's NetworkLobbyPlayer, written for this build: see README. Its slot and readiness go to the clients with the object;
// it stays over scene changes; its client tells the server, as a message, that it is ready.
namespace UnityEngine.Networking
{
	public class NetworkLobbyPlayer : NetworkBehaviour
	{
		public byte slot;
		public bool readyToBegin;

		public override void OnStartClient()
		{
			DontDestroyOnLoad(gameObject);
			OnClientEnterLobby();
		}

		public virtual void OnClientEnterLobby() { }

		public override bool OnSerialize(NetworkWriter writer, bool initialState)
		{
			writer.Write(slot);
			writer.Write(readyToBegin);
			return true;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			slot = reader.ReadByte();
			readyToBegin = reader.ReadBoolean();
		}

		public void SendReadyToBeginMessage()
		{
			NetworkClient client = NetworkClient.Current;
			if (client == null) return;
			NetworkWriter writer = NetworkServer.NewMessage(MsgType.LobbyReadyToBegin);
			writer.Write(slot);
			writer.Write(true);
			client.Send(writer);
		}
	}
}
