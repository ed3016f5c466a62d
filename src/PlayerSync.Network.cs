// PlayerSync network members: sync-var properties and serialization, command/RPC ids, registration, Invoke handlers and Call wrappers.
using UnityEngine;
using UnityEngine.Networking;

public partial class PlayerSync
{
    /// <summary>
    /// Each sync-var setter marks its own dirty bit: classIndex 1, playerSlot 2, playerName 4.
    /// OnSerialize and OnDeserialize test exactly these bits, so a new field needs the next free
    /// bit in all three places.
    /// </summary>
    public int NetworkclassIndex
    {
        get { return classIndex; }
        set { SetSyncVar(value, ref classIndex, 1u); }
    }

    public int NetworkplayerSlot
    {
        get { return playerSlot; }
        set
        {
            // When the local client is active, the setter runs the ChangeSlot hook itself.
            // syncVarHookGuard keeps the hook from re-entering if ChangeSlot sets this property
            // again.
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                ChangeSlot(value);
                syncVarHookGuard = false;
            }
            // SetSyncVar comes after the hook, so during ChangeSlot the playerSlot field still
            // holds the old slot.
            SetSyncVar(value, ref playerSlot, 2u);
        }
    }

    public string NetworkplayerName
    {
        get { return playerName; }
        set { SetSyncVar(value, ref playerName, 4u); }
    }

    /// <summary>
    /// With forceAll, all three fields are written in a fixed order with no mask, and it returns
    /// true. Otherwise the mask goes first, then only the dirty fields. For example, dirty bits 5
    /// (1|4) write the mask 5, then classIndex and playerName, skipping playerSlot.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        if (forceAll)
        {
            writer.WritePackedUInt32((uint)classIndex);
            writer.WritePackedUInt32((uint)playerSlot);
            writer.Write(playerName);
            return true;
        }
        // The mask is written even when it is zero; the method then returns false.
        writer.WritePackedUInt32(syncVarDirtyBits);
        if ((syncVarDirtyBits & 1u) != 0u) writer.WritePackedUInt32((uint)classIndex);
        if ((syncVarDirtyBits & 2u) != 0u) writer.WritePackedUInt32((uint)playerSlot);
        if ((syncVarDirtyBits & 4u) != 0u) writer.Write(playerName);
        return syncVarDirtyBits != 0u;
    }

    /// <summary>
    /// Reads must follow OnSerialize's order exactly; a field read out of order shifts every later
    /// value.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            classIndex = (int)reader.ReadPackedUInt32();
            playerSlot = (int)reader.ReadPackedUInt32();
            playerName = reader.ReadString();
            return;
        }
        uint dirtyBits = reader.ReadPackedUInt32();
        if ((dirtyBits & 1u) != 0u) classIndex = (int)reader.ReadPackedUInt32();
        // On updates, a slot change goes through ChangeSlot rather than plain assignment. The
        // initial state above sets playerSlot directly, with no hook.
        if ((dirtyBits & 2u) != 0u) ChangeSlot((int)reader.ReadPackedUInt32());
        if ((dirtyBits & 4u) != 0u) playerName = reader.ReadString();
    }

    /// <summary>
    /// Message ids set in the static constructor: the Call wrappers write them and the registered
    /// Invoke handlers are looked up by them.
    /// </summary>
    private static int kCmdCmdPropagateInput;
    private static int kRpcRpcReceiveInput;
    private static int kCmdCmdStartSyncOperation;
    private static int kCmdCmdEndSyncOperation;

    /// <summary>
    /// Registration binds each Invoke handler to its id on type initialization, before any message
    /// for this type can be dispatched.
    /// </summary>
    static PlayerSync()
    {
        kCmdCmdPropagateInput = 1421230376;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerSync), kCmdCmdPropagateInput, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdPropagateInput));
        kRpcRpcReceiveInput = -821460043;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerSync), kRpcRpcReceiveInput, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcReceiveInput));
        kCmdCmdStartSyncOperation = 1663956185;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerSync), kCmdCmdStartSyncOperation, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdStartSyncOperation));
        kCmdCmdEndSyncOperation = -1360917878;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerSync), kCmdCmdEndSyncOperation, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdEndSyncOperation));
        NetworkCRC.RegisterBehaviour("PlayerSync", 0);
    }

    /// <summary>
    /// Reads the slot and then the PlayerInput, the order CallCmdPropagateInput writes them;
    /// CheckOnServer drops the call anywhere but the server.
    /// </summary>
    protected static void InvokeCmdCmdPropagateInput(NetworkBehaviour obj, NetworkReader reader)
    {
        if (Unity.NetworkCalls.CheckOnServer("Command CmdPropagateInput called on client.")) ((PlayerSync)obj).CmdPropagateInput((int)reader.ReadPackedUInt32(), Unity.GeneratedNetworkCode._ReadPlayerInput_None(reader));
    }

    protected static void InvokeRpcRpcReceiveInput(NetworkBehaviour obj, NetworkReader reader)
    {
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcReceiveInput called on server.")) ((PlayerSync)obj).RpcReceiveInput((int)reader.ReadPackedUInt32(), Unity.GeneratedNetworkCode._ReadPlayerInput_None(reader));
    }

    protected static void InvokeCmdCmdStartSyncOperation(NetworkBehaviour obj, NetworkReader reader)
    {
        if (Unity.NetworkCalls.CheckOnServer("Command CmdStartSyncOperation called on client.")) ((PlayerSync)obj).CmdStartSyncOperation((int)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdEndSyncOperation(NetworkBehaviour obj, NetworkReader reader)
    {
        if (Unity.NetworkCalls.CheckOnServer("Command CmdEndSyncOperation called on client.")) ((PlayerSync)obj).CmdEndSyncOperation((int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// It returns early unless a client is running. On a host the command method is called
    /// directly, with nothing serialized. A remote client writes the slot and input and sends them
    /// on channel 1.
    /// </summary>
    public void CallCmdPropagateInput(int _playerSlot, PlayerInput input)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdPropagateInput called on server.")) return;
        if (isServer) { CmdPropagateInput(_playerSlot, input); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdPropagateInput);
        writer.WritePackedUInt32((uint)_playerSlot);
        Unity.GeneratedNetworkCode._WritePlayerInput_None(writer, input);
        SendCommandInternal(writer, 1, "CmdPropagateInput");
    }

    /// <summary>
    /// Unlike the command wrappers there is no direct-call path: the RPC is always serialized and
    /// sent.
    /// </summary>
    public void CallRpcReceiveInput(int _playerSlot, PlayerInput input)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcReceiveInput called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcReceiveInput);
        writer.WritePackedUInt32((uint)_playerSlot);
        Unity.GeneratedNetworkCode._WritePlayerInput_None(writer, input);
        SendRPCInternal(writer, 1, "RpcReceiveInput");
    }

    /// <summary>
    /// Same pattern as CallCmdPropagateInput, carrying only the slot.
    /// </summary>
    public void CallCmdStartSyncOperation(int playerSlot)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdStartSyncOperation called on server.")) return;
        if (isServer) { CmdStartSyncOperation(playerSlot); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdStartSyncOperation);
        writer.WritePackedUInt32((uint)playerSlot);
        SendCommandInternal(writer, 1, "CmdStartSyncOperation");
    }

    /// <summary>
    /// Same pattern, carrying only the slot.
    /// </summary>
    public void CallCmdEndSyncOperation(int playerSlot)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdEndSyncOperation called on server.")) return;
        if (isServer) { CmdEndSyncOperation(playerSlot); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdEndSyncOperation);
        writer.WritePackedUInt32((uint)playerSlot);
        SendCommandInternal(writer, 1, "CmdEndSyncOperation");
    }
}
