// RemoteCall network members: command/RPC ids, their registration, Invoke handlers and Call wrappers (written in the code generator's style).
using UnityEngine;
using UnityEngine.Networking;

public partial class RemoteCall
{
    /// <summary>
    /// Ids linking each Invoke handler to the Call wrapper that writes its messages.
    /// </summary>
    private static int kCmdCmdMessage;
    private static int kRpcRpcMessage;

    static RemoteCall()
    {
        kCmdCmdMessage = -1183214271;
        NetworkBehaviour.RegisterCommandDelegate(typeof(RemoteCall), kCmdCmdMessage, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdMessage));
        kRpcRpcMessage = 1739437096;
        NetworkBehaviour.RegisterRpcDelegate(typeof(RemoteCall), kRpcRpcMessage, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcMessage));
        NetworkCRC.RegisterBehaviour("RemoteCall", 0);
    }

    protected static void InvokeCmdCmdMessage(NetworkBehaviour obj, NetworkReader reader)
    {
        // The key arrives as an Int32 cast back to Key, then the length-prefixed byte array,
        // matching the wrappers' writes.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdMessage called on client.")) ((RemoteCall)obj).CmdMessage((Key)reader.ReadInt32(), reader.ReadBytesAndSize());
    }

    protected static void InvokeRpcRpcMessage(NetworkBehaviour obj, NetworkReader reader)
    {
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcMessage called on server.")) ((RemoteCall)obj).RpcMessage((Key)reader.ReadInt32(), reader.ReadBytesAndSize());
    }

    public void CallCmdMessage(Key key, byte[] data)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdMessage called on server.")) return;
        // On a host, CmdMessage runs directly without serializing; otherwise it returns early
        // unless this is a client.
        if (isServer) { CmdMessage(key, data); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdMessage);
        writer.Write((int)key);
        // WriteBytesFull writes the length before the bytes, which is what ReadBytesAndSize
        // expects on the other side.
        writer.WriteBytesFull(data);
        SendCommandInternal(writer, 1, "CmdMessage");
    }

    /// <summary>
    /// There is no direct-call shortcut here; the RPC is always serialized and sent.
    /// </summary>
    public void CallRpcMessage(Key key, byte[] data)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcMessage called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcMessage);
        writer.Write((int)key);
        writer.WriteBytesFull(data);
        SendRPCInternal(writer, 1, "RpcMessage");
    }
}
