// Shared by the hand-written network members (*.Network.cs): the side checks and the message header that
// the networking code generator writes into every command and RPC.
using UnityEngine;
using UnityEngine.Networking;

namespace Unity
{
    public static class NetworkCalls
    {
        public static bool CheckOnServer(string error)
        {
            if (!NetworkServer.active) Debug.LogError(error);
            return NetworkServer.active;
        }

        public static bool CheckOnClient(string error)
        {
            if (!NetworkClient.active) Debug.LogError(error);
            return NetworkClient.active;
        }

        public static NetworkWriter CreateWriter(NetworkBehaviour behaviour, short msgType, int id)
        {
            var writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write(msgType);
            writer.WritePackedUInt32((uint)id);
            writer.Write(behaviour.GetComponent<NetworkIdentity>().netId);
            return writer;
        }
    }
}
