// Stand-in for UNET's NetworkTransform, written for this build: see README. The game that has authority over the object sends its position
// when it moves (a client to the server as a message, the server to the clients with the object's state); the others take it.
namespace UnityEngine.Networking
{
	public class NetworkTransform : NetworkBehaviour
	{
		Vector3 m_Sent;

		void LateUpdate()
		{
			if (!hasAuthority || netId.IsEmpty() || transform.position == m_Sent) return;
			m_Sent = transform.position;
			if (isServer)
			{
				SetDirtyBit(1u);
				return;
			}
			NetworkClient client = NetworkClient.Current;
			if (client == null) return;
			NetworkWriter writer = NetworkServer.NewMessage(MsgType.LocalPlayerTransform);
			writer.Write(netId);
			writer.Write(m_Sent);
			client.Send(writer);
		}

		// On the server, from the client with authority.
		internal void SetFromClient(Vector3 position)
		{
			transform.position = m_Sent = position;
			SetDirtyBit(1u);
		}

		public override bool OnSerialize(NetworkWriter writer, bool initialState)
		{
			writer.Write(transform.position);
			return true;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			Vector3 position = reader.ReadVector3();
			if (!hasAuthority) transform.position = position;
		}
	}
}
