/*
 * Routes Songweaver charge spawning, targeting and triggering to SongweaverChargeManager's server
 * functions. Each static entry point checks GameSync.instance. When it exists, the request goes as
 * a command through the instance attached to the local player; otherwise the manager is called
 * directly. Instances add themselves to a static list from Start when their BaseMovementManager is
 * the local one, and LocalInstance returns the first live entry. The component syncs no state of
 * its own.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class SongweaverChargeRemote : NetworkBehaviour
{
    /// <summary>
    /// Live instances on the local player. The list is created in the static constructor, appended
    /// to in Start and pruned of destroyed entries.
    /// </summary>
    private static List<SongweaverChargeRemote> localInstances;
    private static SongweaverChargeRemote LocalInstance
    {
        get
        {
            // Prunes only when the head entry is null, which Unity's equality also reports for
            // destroyed objects. Example: [destroyed, A] becomes [A] and A is returned; an empty
            // list yields null.
            if (localInstances.Count > 0 &&
                localInstances[0] == null)
            {
                localInstances.RemoveAll(i => i == null);
            }
            if (localInstances.Count > 0)
            {
                return localInstances[0];
            }
            return null;
        }
    }

    private void Start()
    {
        // Only the local player's instance registers, so LocalInstance picks the object this
        // client sends commands through.
        if (GetComponent<BaseMovementManager>().IsLocalBmm)
        {
            // Destroyed entries are dropped before this instance is added.
            localInstances.RemoveAll(i => i == null);
            localInstances.Add(this);
        }
    }

    /// <summary>
    /// Sent as an Int32, so Activate travels as 0 and Expire as 1. Reordering the members changes
    /// what those numbers mean.
    /// </summary>
    enum TriggerType
    {
        Activate,
        Expire,
    }

    /// <summary>
    /// Server-side charge spawning.
    /// </summary>
    public static void ChargeSpawn(SongweaverChargeManager.ChargeSpawnData chargeSpawnData)
    {
        // With GameSync present, the data goes to the server as a command through the local
        // instance. Without it, the manager is called in place.
        if (GameSync.instance != null)
        {
            LocalInstance.CallCmdChargeSpawn(chargeSpawnData);
        }
        else
        {
            SongweaverChargeManager.ChargeSpawnOnServer(chargeSpawnData);
        }
    }

    [Command(channel = 1)]
    private void CmdChargeSpawn(SongweaverChargeManager.ChargeSpawnData chargeSpawnData)
    {
        SongweaverChargeManager.ChargeSpawnOnServer(chargeSpawnData);
    }

    /// <summary>
    /// Server-side target setting.
    /// </summary>
    public static void ChargeSetTarget(SongweaverCharge charge, BaseMovementManager target)
    {
        if (GameSync.instance != null)
        {
            // Only the charge id and the target's GameObject cross the network, not the charge
            // itself.
            LocalInstance.CallCmdChargeSetTarget(charge.ChargeId, target.gameObject);
        }
        else
        {
            SongweaverChargeManager.ChargeSetTargetOnServer(charge.ChargeId, target.gameObject);
        }
    }

    [Command(channel = 1)]
    private void CmdChargeSetTarget(int chargeId, GameObject target)
    {
        SongweaverChargeManager.ChargeSetTargetOnServer(chargeId, target);
    }

    /// <summary>
    /// Server-side charge trigger.
    /// </summary>
    public static void ChargeActivate(SongweaverCharge charge)
    {
        ChargeTrigger(charge.ChargeId, TriggerType.Activate);
    }

    public static void ChargeExpire(SongweaverCharge charge)
    {
        ChargeTrigger(charge.ChargeId, TriggerType.Expire);
    }

    /// <summary>
    /// Maps the trigger kind onto the matching manager call. A value outside the enum, such as 2
    /// read off the wire, matches no case and does nothing.
    /// </summary>
    private void HandleChargeTrigger(int chargeId, TriggerType triggerType)
    {
        switch (triggerType)
        {
            case TriggerType.Activate:
                SongweaverChargeManager.ChargeActivateOnServer(chargeId);
                break;
            case TriggerType.Expire:
                SongweaverChargeManager.ChargeExpireOnServer(chargeId);
                break;
        }
    }

    private static void ChargeTrigger(int chargeId, TriggerType triggerType)
    {
        if (GameSync.instance != null)
        {
            LocalInstance.CallCmdChargeTrigger(chargeId, triggerType);
        }
        else
        {
            // Without GameSync the trigger is handled locally, still through the local instance.
            LocalInstance.HandleChargeTrigger(chargeId, triggerType);
        }
    }

    [Command(channel = 1)]
    private void CmdChargeTrigger(int chargeId, TriggerType triggerType)
    {
        LocalInstance.HandleChargeTrigger(chargeId, triggerType);
    }

    private void UNetVersion()
    {
    }

    /// <summary>
    /// Server-side dispatch that reads ChargeSpawnData with the helper paired to the writer in
    /// CallCmdChargeSpawn.
    /// </summary>
    protected static void InvokeCmdCmdChargeSpawn(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdChargeSpawn called on client.");
            return;
        }
        ((SongweaverChargeRemote)obj).CmdChargeSpawn(Unity.GeneratedNetworkCode._ReadChargeSpawnData_SongweaverChargeManager(reader));
    }

    /// <summary>
    /// Reads the id as a packed uint and the target with ReadGameObject, mirroring
    /// CallCmdChargeSetTarget.
    /// </summary>
    protected static void InvokeCmdCmdChargeSetTarget(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdChargeSetTarget called on client.");
            return;
        }
        ((SongweaverChargeRemote)obj).CmdChargeSetTarget((int)reader.ReadPackedUInt32(), reader.ReadGameObject());
    }

    /// <summary>
    /// The trigger kind is read as an Int32 and cast back to TriggerType, matching the int written
    /// by CallCmdChargeTrigger.
    /// </summary>
    protected static void InvokeCmdCmdChargeTrigger(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdChargeTrigger called on client.");
            return;
        }
        ((SongweaverChargeRemote)obj).CmdChargeTrigger((int)reader.ReadPackedUInt32(), (SongweaverChargeRemote.TriggerType)reader.ReadInt32());
    }

    /// <summary>
    /// On a host the command runs directly. Otherwise a header (short 0, Command type, command id,
    /// netId) is followed by the spawn data and sent on channel 1.
    /// </summary>
    public void CallCmdChargeSpawn(SongweaverChargeManager.ChargeSpawnData chargeSpawnData)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdChargeSpawn called on server.");
            return;
        }
        if (base.isServer)
        {
            this.CmdChargeSpawn(chargeSpawnData);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)SongweaverChargeRemote.kCmdCmdChargeSpawn);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        Unity.GeneratedNetworkCode._WriteChargeSpawnData_SongweaverChargeManager(networkWriter, chargeSpawnData);
        this.SendCommandInternal(networkWriter, 1, "CmdChargeSpawn");
    }

    /// <summary>
    /// Writes the charge id as a packed uint and then the target GameObject. A negative id
    /// round-trips through the uint cast.
    /// </summary>
    public void CallCmdChargeSetTarget(int chargeId, GameObject target)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdChargeSetTarget called on server.");
            return;
        }
        if (base.isServer)
        {
            this.CmdChargeSetTarget(chargeId, target);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)SongweaverChargeRemote.kCmdCmdChargeSetTarget);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)chargeId);
        networkWriter.Write(target);
        this.SendCommandInternal(networkWriter, 1, "CmdChargeSetTarget");
    }

    /// <summary>
    /// Private and reached only through ChargeTrigger. It writes the id and then the enum as an
    /// Int32.
    /// </summary>
    private void CallCmdChargeTrigger(int chargeId, SongweaverChargeRemote.TriggerType triggerType)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdChargeTrigger called on server.");
            return;
        }
        if (base.isServer)
        {
            this.CmdChargeTrigger(chargeId, triggerType);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write(MsgType.Command);
        networkWriter.WritePackedUInt32((uint)SongweaverChargeRemote.kCmdCmdChargeTrigger);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)chargeId);
        networkWriter.Write((int)triggerType);
        this.SendCommandInternal(networkWriter, 1, "CmdChargeTrigger");
    }

    /// <summary>
    /// Returns false and writes nothing, so there is no state to send. OnDeserialize reads nothing
    /// to match.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }

    #region Static registration
    private static int kCmdCmdChargeSpawn;

    private static int kCmdCmdChargeSetTarget;

    private static int kCmdCmdChargeTrigger;

    /// <summary>
    /// Creates the instance list before any Start can add to it and registers each command id with
    /// its invoker. This class registers no RPCs.
    /// </summary>
    static SongweaverChargeRemote()
    {
        localInstances = new List<SongweaverChargeRemote>();
        kCmdCmdChargeSpawn = -1313718328;
        NetworkBehaviour.RegisterCommandDelegate(typeof(SongweaverChargeRemote), kCmdCmdChargeSpawn, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdChargeSpawn));
        kCmdCmdChargeSetTarget = 1168844384;
        NetworkBehaviour.RegisterCommandDelegate(typeof(SongweaverChargeRemote), kCmdCmdChargeSetTarget, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdChargeSetTarget));
        kCmdCmdChargeTrigger = 1188741829;
        NetworkBehaviour.RegisterCommandDelegate(typeof(SongweaverChargeRemote), kCmdCmdChargeTrigger, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdChargeTrigger));
        NetworkCRC.RegisterBehaviour("SongweaverChargeRemote", 0);
    }
    #endregion
}
