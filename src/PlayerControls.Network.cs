// PlayerControls network members: command/RPC ids, their registration, Invoke handlers and Call wrappers (written in the code generator's style).
using UnityEngine;
using UnityEngine.Networking;

public partial class PlayerControls
{
    /// <summary>
    /// Message ids, one per command or RPC, zero until the static constructor assigns them. The
    /// Call wrapper that writes a message and the Invoke handler registered for it use the same
    /// field, and every peer must hold the same value for a message to reach its handler.
    /// </summary>
    private static int kCmdCmdPropagateInput;
    private static int kCmdCmdPropagateDamage;
    private static int kRpcRpcPropagateDamage;
    private static int kCmdCmdPropagateLavaGiantKneeDamage;
    private static int kRpcRpcPropagateLavaGiantKneeDamage;
    private static int kCmdCmdSyncHealthAndEnergy;
    private static int kRpcRpcSyncHealthAndEnergy;
    private static int kCmdCmdSyncDeath;
    private static int kCmdCmdSetWorldMapCursorPos;
    private static int kCmdCmdPortalInteraction;
    private static int kRpcRpcPortalInteraction;
    private static int kCmdCmdShowWorldMap;
    private static int kRpcRpcShowWorldMap;
    private static int kCmdCmdWorldMapSelectSpot;
    private static int kRpcRpcWorldMapSelectSpot;
    private static int kCmdCmdSpawnProjectileOnClients;
    private static int kRpcRpcSpawnProjectileOnClients;
    private static int kCmdCmdStartCamp;
    private static int kRpcRpcStartCamp;
    private static int kCmdCmdSelectCampActivity;
    private static int kRpcRpcSelectCampActivity;
    private static int kCmdCmdUnselectCampActivity;
    private static int kRpcRpcUnselectCampActivity;
    private static int kCmdCmdAllPlayersSpawnedOnThisClient;
    private static int kRpcRpcHideLoadingPanelEverywhere;
    private static int kCmdCmdStartSyncOperation;
    private static int kCmdCmdEndSyncOperation;
    private static int kCmdCmdSmashObject;
    private static int kRpcRpcSmashObject;
    private static int kCmdCmdAwardSelected;
    private static int kRpcRpcAwardSelected;
    private static int kCmdCmdInitializeServerDialogue;
    private static int kRpcRpcInitializeServerDialogue;
    private static int kCmdCmdNetDialogueShowNextNode;
    private static int kRpcRpcNetDialogueShowNextNode;
    private static int kRpcRpcCloseDialogue;
    private static int kRpcRpcOpenArena;
    private static int kRpcRpcCloseArena;
    private static int kCmdCmdHandleArenaEvent;
    private static int kRpcRpcHandleArenaEvent;
    private static int kCmdCmdSpawnEffectPrefab;
    private static int kRpcRpcSpawnEffectPrefab;
    private static int kCmdCmdRemoteCall2Integers;
    private static int kRpcRpcRemoteCall2Integers;

    /// <summary>
    /// Runs once, before the type is first used, so each handler is registered before any
    /// PlayerControls message can be dispatched. Each id is assigned on the line before its
    /// registration; registering first would file the handler under 0.
    /// </summary>
    static PlayerControls()
    {
        kCmdCmdPropagateInput = 33232833;
        // Command handlers go into the library's command table for this type, keyed by id; a
        // command arriving on the server with that id is passed, with its reader, to the handler.
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdPropagateInput, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdPropagateInput));
        kCmdCmdPropagateDamage = -1355324846;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdPropagateDamage, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdPropagateDamage));
        kRpcRpcPropagateDamage = 1263218859;
        // RPC handlers are registered with RegisterRpcDelegate but share the CmdDelegate
        // signature, taking the target behaviour and a reader positioned at the arguments.
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcPropagateDamage, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcPropagateDamage));
        kCmdCmdPropagateLavaGiantKneeDamage = 771353072;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdPropagateLavaGiantKneeDamage, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdPropagateLavaGiantKneeDamage));
        kRpcRpcPropagateLavaGiantKneeDamage = -62259201;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcPropagateLavaGiantKneeDamage, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcPropagateLavaGiantKneeDamage));
        kCmdCmdSyncHealthAndEnergy = 775921458;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdSyncHealthAndEnergy, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSyncHealthAndEnergy));
        kRpcRpcSyncHealthAndEnergy = -1253179437;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcSyncHealthAndEnergy, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSyncHealthAndEnergy));
        // CmdSyncDeath has only a command id and no RPC twin; the same holds for the world map
        // cursor, CmdAllPlayersSpawnedOnThisClient and the two sync-operation commands.
        kCmdCmdSyncDeath = -1521246821;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdSyncDeath, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSyncDeath));
        kCmdCmdSetWorldMapCursorPos = 962971142;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdSetWorldMapCursorPos, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSetWorldMapCursorPos));
        kCmdCmdPortalInteraction = 21251522;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdPortalInteraction, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdPortalInteraction));
        kRpcRpcPortalInteraction = -954366917;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcPortalInteraction, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcPortalInteraction));
        kCmdCmdShowWorldMap = -1616906245;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdShowWorldMap, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdShowWorldMap));
        kRpcRpcShowWorldMap = 735059640;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcShowWorldMap, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcShowWorldMap));
        kCmdCmdWorldMapSelectSpot = 1313870206;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdWorldMapSelectSpot, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdWorldMapSelectSpot));
        kRpcRpcWorldMapSelectSpot = -2004468823;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcWorldMapSelectSpot, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcWorldMapSelectSpot));
        kCmdCmdSpawnProjectileOnClients = 1342811019;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdSpawnProjectileOnClients, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSpawnProjectileOnClients));
        kRpcRpcSpawnProjectileOnClients = 1133796344;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcSpawnProjectileOnClients, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSpawnProjectileOnClients));
        kCmdCmdStartCamp = 692401189;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdStartCamp, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdStartCamp));
        kRpcRpcStartCamp = 2113252084;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcStartCamp, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcStartCamp));
        kCmdCmdSelectCampActivity = 941301968;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdSelectCampActivity, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSelectCampActivity));
        kRpcRpcSelectCampActivity = -2070839649;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcSelectCampActivity, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSelectCampActivity));
        kCmdCmdUnselectCampActivity = -1282960889;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdUnselectCampActivity, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdUnselectCampActivity));
        kRpcRpcUnselectCampActivity = 447285564;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcUnselectCampActivity, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcUnselectCampActivity));
        kCmdCmdAllPlayersSpawnedOnThisClient = -1084665115;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdAllPlayersSpawnedOnThisClient, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdAllPlayersSpawnedOnThisClient));
        // RpcHideLoadingPanelEverywhere has only an RPC id and no command, so only server code can
        // start it.
        kRpcRpcHideLoadingPanelEverywhere = 1749747883;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcHideLoadingPanelEverywhere, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcHideLoadingPanelEverywhere));
        kCmdCmdStartSyncOperation = -238411696;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdStartSyncOperation, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdStartSyncOperation));
        kCmdCmdEndSyncOperation = -858860277;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdEndSyncOperation, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdEndSyncOperation));
        kCmdCmdSmashObject = -770877209;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdSmashObject, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSmashObject));
        kRpcRpcSmashObject = 101176434;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcSmashObject, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSmashObject));
        kCmdCmdAwardSelected = -721783956;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdAwardSelected, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdAwardSelected));
        kRpcRpcAwardSelected = -1204205307;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcAwardSelected, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcAwardSelected));
        kCmdCmdInitializeServerDialogue = -2074635861;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdInitializeServerDialogue, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdInitializeServerDialogue));
        kRpcRpcInitializeServerDialogue = -99829440;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcInitializeServerDialogue, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcInitializeServerDialogue));
        kCmdCmdNetDialogueShowNextNode = 1582349445;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdNetDialogueShowNextNode, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdNetDialogueShowNextNode));
        kRpcRpcNetDialogueShowNextNode = -800004624;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcNetDialogueShowNextNode, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcNetDialogueShowNextNode));
        // Closing dialogue and opening or closing the arena exist only as RPCs, sent by the server
        // alone.
        kRpcRpcCloseDialogue = 1579828771;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcCloseDialogue, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcCloseDialogue));
        kRpcRpcOpenArena = -967334374;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcOpenArena, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcOpenArena));
        kRpcRpcCloseArena = 1569502168;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcCloseArena, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcCloseArena));
        kCmdCmdHandleArenaEvent = 591729959;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdHandleArenaEvent, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdHandleArenaEvent));
        kRpcRpcHandleArenaEvent = 242618340;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcHandleArenaEvent, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcHandleArenaEvent));
        kCmdCmdSpawnEffectPrefab = 1952992380;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdSpawnEffectPrefab, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSpawnEffectPrefab));
        kRpcRpcSpawnEffectPrefab = 1116847329;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcSpawnEffectPrefab, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSpawnEffectPrefab));
        kCmdCmdRemoteCall2Integers = -1101836561;
        NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControls), kCmdCmdRemoteCall2Integers, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdRemoteCall2Integers));
        kRpcRpcRemoteCall2Integers = -702368370;
        NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControls), kRpcRpcRemoteCall2Integers, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcRemoteCall2Integers));
        // Records the script name with the value 0 in the library's CRC table, which connecting
        // peers compare so that mismatched network scripts are noticed.
        NetworkCRC.RegisterBehaviour("PlayerControls", 0);
    }

    /// <summary>
    /// Runs on the server when a CmdPropagateInput message arrives. If CheckOnServer returns false
    /// the message is ignored; otherwise the arguments are read in the order CallCmdPropagateInput
    /// wrote them: the packed slot, then the PlayerInput through its paired reader.
    /// </summary>
    protected static void InvokeCmdCmdPropagateInput(NetworkBehaviour obj, NetworkReader reader)
    {
        // The cast to PlayerControls holds because the handler is registered for
        // typeof(PlayerControls) only; the (int) on ReadPackedUInt32 undoes the uint cast the
        // writer applied.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdPropagateInput called on client.")) ((PlayerControls)obj).CmdPropagateInput((int)reader.ReadPackedUInt32(), Unity.GeneratedNetworkCode._ReadPlayerInput_None(reader));
    }

    /// <summary>
    /// Reads DamageData and then the NetworkIdentity, the order both damage Call wrappers write;
    /// reversing either side alone would misread every following byte.
    /// </summary>
    protected static void InvokeCmdCmdPropagateDamage(NetworkBehaviour obj, NetworkReader reader)
    {
        if (Unity.NetworkCalls.CheckOnServer("Command CmdPropagateDamage called on client.")) ((PlayerControls)obj).CmdPropagateDamage(Unity.GeneratedNetworkCode._ReadDamageData_None(reader), reader.ReadNetworkIdentity());
    }

    /// <summary>
    /// The client-side twin of the damage command: same layout, accepted only when CheckOnClient
    /// passes.
    /// </summary>
    protected static void InvokeRpcRpcPropagateDamage(NetworkBehaviour obj, NetworkReader reader)
    {
        // CheckOnClient is the guard for RPCs, as CheckOnServer is for commands; an accepted
        // message runs RpcPropagateDamage on this client's copy of the object.
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcPropagateDamage called on server.")) ((PlayerControls)obj).RpcPropagateDamage(Unity.GeneratedNetworkCode._ReadDamageData_None(reader), reader.ReadNetworkIdentity());
    }

    /// <summary>
    /// The knee-damage pair repeats the plain damage layout under its own ids; the ids alone choose
    /// which method runs.
    /// </summary>
    protected static void InvokeCmdCmdPropagateLavaGiantKneeDamage(NetworkBehaviour obj, NetworkReader reader)
    {
        if (Unity.NetworkCalls.CheckOnServer("Command CmdPropagateLavaGiantKneeDamage called on client.")) ((PlayerControls)obj).CmdPropagateLavaGiantKneeDamage(Unity.GeneratedNetworkCode._ReadDamageData_None(reader), reader.ReadNetworkIdentity());
    }

    protected static void InvokeRpcRpcPropagateLavaGiantKneeDamage(NetworkBehaviour obj, NetworkReader reader)
    {
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcPropagateLavaGiantKneeDamage called on server.")) ((PlayerControls)obj).RpcPropagateLavaGiantKneeDamage(Unity.GeneratedNetworkCode._ReadDamageData_None(reader), reader.ReadNetworkIdentity());
    }

    protected static void InvokeCmdCmdSyncHealthAndEnergy(NetworkBehaviour obj, NetworkReader reader)
    {
        // Three packed values, slot, health, energy; each is read as a uint and cast back, so a
        // value written as -5 leaves as 4294967291 and comes back as -5.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdSyncHealthAndEnergy called on client.")) ((PlayerControls)obj).CmdSyncHealthAndEnergy((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcSyncHealthAndEnergy(NetworkBehaviour obj, NetworkReader reader)
    {
        // Reading order must stay slot, health, energy to match CallRpcSyncHealthAndEnergy;
        // swapping health and energy in one place only would swap them silently, since both are
        // plain packed ints.
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcSyncHealthAndEnergy called on server.")) ((PlayerControls)obj).RpcSyncHealthAndEnergy((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdSyncDeath(NetworkBehaviour obj, NetworkReader reader)
    {
        // The dead creature comes first as a GameObject, then DamageData. GameObjects travel as
        // network ids and are looked up by the library on arrival, so the object must be a
        // networked one the receiver knows.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdSyncDeath called on client.")) ((PlayerControls)obj).CmdSyncDeath(reader.ReadGameObject(), Unity.GeneratedNetworkCode._ReadDamageData_None(reader));
    }

    protected static void InvokeCmdCmdSetWorldMapCursorPos(NetworkBehaviour obj, NetworkReader reader)
    {
        // Packed player value, then the cursor position as a Vector2.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdSetWorldMapCursorPos called on client.")) ((PlayerControls)obj).CmdSetWorldMapCursorPos((int)reader.ReadPackedUInt32(), reader.ReadVector2());
    }

    protected static void InvokeCmdCmdPortalInteraction(NetworkBehaviour obj, NetworkReader reader)
    {
        // Two GameObjects, the portal then the interactor, and a NetworkHash128, in the same order
        // for command and RPC.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdPortalInteraction called on client.")) ((PlayerControls)obj).CmdPortalInteraction(reader.ReadGameObject(), reader.ReadGameObject(), reader.ReadNetworkHash128());
    }

    protected static void InvokeRpcRpcPortalInteraction(NetworkBehaviour obj, NetworkReader reader)
    {
        // Accepted only on a client; the hash is read after both objects, as
        // CallRpcPortalInteraction writes it.
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcPortalInteraction called on server.")) ((PlayerControls)obj).RpcPortalInteraction(reader.ReadGameObject(), reader.ReadGameObject(), reader.ReadNetworkHash128());
    }

    protected static void InvokeCmdCmdShowWorldMap(NetworkBehaviour obj, NetworkReader reader)
    {
        // No arguments: the id alone says what to do, and the reader is not touched.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdShowWorldMap called on client.")) ((PlayerControls)obj).CmdShowWorldMap();
    }

    protected static void InvokeRpcRpcShowWorldMap(NetworkBehaviour obj, NetworkReader reader)
    {
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcShowWorldMap called on server.")) ((PlayerControls)obj).RpcShowWorldMap();
    }

    protected static void InvokeCmdCmdWorldMapSelectSpot(NetworkBehaviour obj, NetworkReader reader)
    {
        // Packed player number, the MapCoordinate through its paired reader, then one Boolean,
        // which the command names revertPrevious and the RPC cancelSelection.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdWorldMapSelectSpot called on client.")) ((PlayerControls)obj).CmdWorldMapSelectSpot((int)reader.ReadPackedUInt32(), Unity.GeneratedNetworkCode._ReadMapCoordinate_None(reader), reader.ReadBoolean());
    }

    protected static void InvokeRpcRpcWorldMapSelectSpot(NetworkBehaviour obj, NetworkReader reader)
    {
        // Client twin of the spot selection with the same reading order.
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcWorldMapSelectSpot called on server.")) ((PlayerControls)obj).RpcWorldMapSelectSpot((int)reader.ReadPackedUInt32(), Unity.GeneratedNetworkCode._ReadMapCoordinate_None(reader), reader.ReadBoolean());
    }

    protected static void InvokeCmdCmdSpawnProjectileOnClients(NetworkBehaviour obj, NetworkReader reader)
    {
        // The projectile data goes through _ReadNetProjectileData_PlayerControls, which must stay
        // in step with _WriteNetProjectileData_PlayerControls used by both projectile wrappers.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdSpawnProjectileOnClients called on client.")) ((PlayerControls)obj).CmdSpawnProjectileOnClients(Unity.GeneratedNetworkCode._ReadNetProjectileData_PlayerControls(reader));
    }

    protected static void InvokeRpcRpcSpawnProjectileOnClients(NetworkBehaviour obj, NetworkReader reader)
    {
        // Clients decode the same projectile layout with the same reader.
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcSpawnProjectileOnClients called on server.")) ((PlayerControls)obj).RpcSpawnProjectileOnClients(Unity.GeneratedNetworkCode._ReadNetProjectileData_PlayerControls(reader));
    }

    protected static void InvokeCmdCmdStartCamp(NetworkBehaviour obj, NetworkReader reader)
    {
        // Camp choices arrive as a string array through _ReadArrayString_None, the partner of
        // _WriteArrayString_None.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdStartCamp called on client.")) ((PlayerControls)obj).CmdStartCamp(Unity.GeneratedNetworkCode._ReadArrayString_None(reader));
    }

    protected static void InvokeRpcRpcStartCamp(NetworkBehaviour obj, NetworkReader reader)
    {
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcStartCamp called on server.")) ((PlayerControls)obj).RpcStartCamp(Unity.GeneratedNetworkCode._ReadArrayString_None(reader));
    }

    protected static void InvokeCmdCmdSelectCampActivity(NetworkBehaviour obj, NetworkReader reader)
    {
        // Packed slot, then the activity name; select and unselect use the same layout and only
        // the id tells them apart.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdSelectCampActivity called on client.")) ((PlayerControls)obj).CmdSelectCampActivity((int)reader.ReadPackedUInt32(), reader.ReadString());
    }

    protected static void InvokeRpcRpcSelectCampActivity(NetworkBehaviour obj, NetworkReader reader)
    {
        // The client twins of select and unselect read slot then name, in the same order as the
        // commands.
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcSelectCampActivity called on server.")) ((PlayerControls)obj).RpcSelectCampActivity((int)reader.ReadPackedUInt32(), reader.ReadString());
    }

    protected static void InvokeCmdCmdUnselectCampActivity(NetworkBehaviour obj, NetworkReader reader)
    {
        if (Unity.NetworkCalls.CheckOnServer("Command CmdUnselectCampActivity called on client.")) ((PlayerControls)obj).CmdUnselectCampActivity((int)reader.ReadPackedUInt32(), reader.ReadString());
    }

    protected static void InvokeRpcRpcUnselectCampActivity(NetworkBehaviour obj, NetworkReader reader)
    {
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcUnselectCampActivity called on server.")) ((PlayerControls)obj).RpcUnselectCampActivity((int)reader.ReadPackedUInt32(), reader.ReadString());
    }

    protected static void InvokeCmdCmdAllPlayersSpawnedOnThisClient(NetworkBehaviour obj, NetworkReader reader)
    {
        // Carries no arguments; only the target object and the id reach the server.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdAllPlayersSpawnedOnThisClient called on client.")) ((PlayerControls)obj).CmdAllPlayersSpawnedOnThisClient();
    }

    protected static void InvokeRpcRpcHideLoadingPanelEverywhere(NetworkBehaviour obj, NetworkReader reader)
    {
        // No arguments; only a client accepts it.
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcHideLoadingPanelEverywhere called on server.")) ((PlayerControls)obj).RpcHideLoadingPanelEverywhere();
    }

    protected static void InvokeCmdCmdStartSyncOperation(NetworkBehaviour obj, NetworkReader reader)
    {
        // Start and end sync operations share one layout, a packed player slot, and differ only by
        // id.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdStartSyncOperation called on client.")) ((PlayerControls)obj).CmdStartSyncOperation((int)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdEndSyncOperation(NetworkBehaviour obj, NetworkReader reader)
    {
        if (Unity.NetworkCalls.CheckOnServer("Command CmdEndSyncOperation called on client.")) ((PlayerControls)obj).CmdEndSyncOperation((int)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdSmashObject(NetworkBehaviour obj, NetworkReader reader)
    {
        // Only the smashed object's network reference is sent, for both command and RPC.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdSmashObject called on client.")) ((PlayerControls)obj).CmdSmashObject(reader.ReadGameObject());
    }

    protected static void InvokeRpcRpcSmashObject(NetworkBehaviour obj, NetworkReader reader)
    {
        // Client side of the smash, with the same single object reference.
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcSmashObject called on server.")) ((PlayerControls)obj).RpcSmashObject(reader.ReadGameObject());
    }

    protected static void InvokeCmdCmdAwardSelected(NetworkBehaviour obj, NetworkReader reader)
    {
        // Packed player number, award title, packed kills, packed deaths, in the order
        // CallCmdAwardSelected and CallRpcAwardSelected write them.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdAwardSelected called on client.")) ((PlayerControls)obj).CmdAwardSelected((int)reader.ReadPackedUInt32(), reader.ReadString(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcAwardSelected(NetworkBehaviour obj, NetworkReader reader)
    {
        // Client twin of the award message with the same four fields.
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcAwardSelected called on server.")) ((PlayerControls)obj).RpcAwardSelected((int)reader.ReadPackedUInt32(), reader.ReadString(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdInitializeServerDialogue(NetworkBehaviour obj, NetworkReader reader)
    {
        // Five fields: dialogue id, restore-camera flag, packed slot, source GameObject,
        // NetworkHash128. Moving one of them on either side without the other shifts every later
        // read.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdInitializeServerDialogue called on client.")) ((PlayerControls)obj).CmdInitializeServerDialogue(reader.ReadString(), reader.ReadBoolean(), (int)reader.ReadPackedUInt32(), reader.ReadGameObject(), reader.ReadNetworkHash128());
    }

    protected static void InvokeRpcRpcInitializeServerDialogue(NetworkBehaviour obj, NetworkReader reader)
    {
        // Client twin of the dialogue start, with the same five fields in the same order.
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcInitializeServerDialogue called on server.")) ((PlayerControls)obj).RpcInitializeServerDialogue(reader.ReadString(), reader.ReadBoolean(), (int)reader.ReadPackedUInt32(), reader.ReadGameObject(), reader.ReadNetworkHash128());
    }

    protected static void InvokeCmdCmdNetDialogueShowNextNode(NetworkBehaviour obj, NetworkReader reader)
    {
        // The next node is sent as its id string alone.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdNetDialogueShowNextNode called on client.")) ((PlayerControls)obj).CmdNetDialogueShowNextNode(reader.ReadString());
    }

    protected static void InvokeRpcRpcNetDialogueShowNextNode(NetworkBehaviour obj, NetworkReader reader)
    {
        // Client twin, again reading only the node id string.
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcNetDialogueShowNextNode called on server.")) ((PlayerControls)obj).RpcNetDialogueShowNextNode(reader.ReadString());
    }

    protected static void InvokeRpcRpcCloseDialogue(NetworkBehaviour obj, NetworkReader reader)
    {
        // RpcCloseDialogue takes the dialogue id string, read the same way as the node id.
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcCloseDialogue called on server.")) ((PlayerControls)obj).RpcCloseDialogue(reader.ReadString());
    }

    protected static void InvokeRpcRpcOpenArena(NetworkBehaviour obj, NetworkReader reader)
    {
        // Arena open and close each carry a single Vector2 position.
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcOpenArena called on server.")) ((PlayerControls)obj).RpcOpenArena(reader.ReadVector2());
    }

    protected static void InvokeRpcRpcCloseArena(NetworkBehaviour obj, NetworkReader reader)
    {
        // The same single Vector2 as opening, under the close id.
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcCloseArena called on server.")) ((PlayerControls)obj).RpcCloseArena(reader.ReadVector2());
    }

    protected static void InvokeCmdCmdHandleArenaEvent(NetworkBehaviour obj, NetworkReader reader)
    {
        // The RPCType is written as a plain four-byte int, not packed, and cast back to the enum
        // on read; a number the receiver's enum lacks still casts without error. Two packed ints
        // follow.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdHandleArenaEvent called on client.")) ((PlayerControls)obj).CmdHandleArenaEvent(reader.ReadVector2(), (RPCType)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcHandleArenaEvent(NetworkBehaviour obj, NetworkReader reader)
    {
        // Client twin of the arena event with the same enum-then-two-ints layout.
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcHandleArenaEvent called on server.")) ((PlayerControls)obj).RpcHandleArenaEvent(reader.ReadVector2(), (RPCType)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdSpawnEffectPrefab(NetworkBehaviour obj, NetworkReader reader)
    {
        // Effect type as a four-byte int cast to EffectInstance.Type, then a Vector3 position and
        // the packed owner slot.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdSpawnEffectPrefab called on client.")) ((PlayerControls)obj).CmdSpawnEffectPrefab((EffectInstance.Type)reader.ReadInt32(), reader.ReadVector3(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcSpawnEffectPrefab(NetworkBehaviour obj, NetworkReader reader)
    {
        // Client twin of the effect spawn, in the same fixed-int, Vector3, packed-int order.
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcSpawnEffectPrefab called on server.")) ((PlayerControls)obj).RpcSpawnEffectPrefab((EffectInstance.Type)reader.ReadInt32(), reader.ReadVector3(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeCmdCmdRemoteCall2Integers(NetworkBehaviour obj, NetworkReader reader)
    {
        // A general two-argument message: the RPCType says what the two packed ints mean, and the
        // same three fields serve command and RPC.
        if (Unity.NetworkCalls.CheckOnServer("Command CmdRemoteCall2Integers called on client.")) ((PlayerControls)obj).CmdRemoteCall2Integers((RPCType)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcRemoteCall2Integers(NetworkBehaviour obj, NetworkReader reader)
    {
        // Client twin with the same three fields.
        if (Unity.NetworkCalls.CheckOnClient("RPC RpcRemoteCall2Integers called on server.")) ((PlayerControls)obj).RpcRemoteCall2Integers((RPCType)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Client entry point for CmdPropagateInput. If CheckOnClient returns false nothing happens. On
    /// the server itself, as on a host, the command body runs at once with no message; otherwise
    /// the slot and input are written under kCmdCmdPropagateInput and sent.
    /// </summary>
    public void CallCmdPropagateInput(int _playerSlot, PlayerInput input)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdPropagateInput called on server.")) return;
        if (isServer) { CmdPropagateInput(_playerSlot, input); return; }
        // CreateWriter opens a command message for this object under the id; every argument
        // written after it must follow the handler's reading order.
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdPropagateInput);
        // The int is cast to uint for packing; -1 becomes 4294967295, which the handler casts back
        // to -1.
        writer.WritePackedUInt32((uint)_playerSlot);
        // The input goes through _WritePlayerInput_None, the partner of _ReadPlayerInput_None in
        // the handler.
        Unity.GeneratedNetworkCode._WritePlayerInput_None(writer, input);
        // The 1 is the channel index; what delivery that channel gives depends on the network
        // setup.
        SendCommandInternal(writer, 1, "CmdPropagateInput");
    }

    /// <summary>
    /// Sent on channel 2, unlike the knee-damage command on channel 1; the DamageData is written
    /// before the identity because InvokeCmdCmdPropagateDamage reads it first.
    /// </summary>
    public void CallCmdPropagateDamage(DamageData damage, NetworkIdentity networkId)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdPropagateDamage called on server.")) return;
        if (isServer) { CmdPropagateDamage(damage, networkId); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdPropagateDamage);
        Unity.GeneratedNetworkCode._WriteDamageData_None(writer, damage);
        writer.Write(networkId);
        SendCommandInternal(writer, 2, "CmdPropagateDamage");
    }

    /// <summary>
    /// Server-side broadcast: returns unless CheckOnServer passes and sends an RPC on channel 2
    /// that clients decode in InvokeRpcRpcPropagateDamage.
    /// </summary>
    public void CallRpcPropagateDamage(DamageData damage, NetworkIdentity networkId)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcPropagateDamage called on client.")) return;
        // RPC wrappers have no isServer shortcut: the server builds the message and the clients
        // run the method when it arrives.
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcPropagateDamage);
        Unity.GeneratedNetworkCode._WriteDamageData_None(writer, damage);
        writer.Write(networkId);
        // Channel 2, the same channel as the damage command.
        SendRPCInternal(writer, 2, "RpcPropagateDamage");
    }

    /// <summary>
    /// Same body as CallCmdPropagateDamage but under the knee-damage id and on channel 1.
    /// </summary>
    public void CallCmdPropagateLavaGiantKneeDamage(DamageData damage, NetworkIdentity networkId)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdPropagateLavaGiantKneeDamage called on server.")) return;
        if (isServer) { CmdPropagateLavaGiantKneeDamage(damage, networkId); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdPropagateLavaGiantKneeDamage);
        Unity.GeneratedNetworkCode._WriteDamageData_None(writer, damage);
        writer.Write(networkId);
        SendCommandInternal(writer, 1, "CmdPropagateLavaGiantKneeDamage");
    }

    /// <summary>
    /// Same layout as the plain damage RPC, under the knee-damage id and on channel 1.
    /// </summary>
    public void CallRpcPropagateLavaGiantKneeDamage(DamageData damage, NetworkIdentity networkId)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcPropagateLavaGiantKneeDamage called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcPropagateLavaGiantKneeDamage);
        Unity.GeneratedNetworkCode._WriteDamageData_None(writer, damage);
        writer.Write(networkId);
        SendRPCInternal(writer, 1, "RpcPropagateLavaGiantKneeDamage");
    }

    /// <summary>
    /// Slot, health and energy are each cast to uint and packed, so small non-negative numbers such
    /// as a health of 100 take a single byte.
    /// </summary>
    public void CallCmdSyncHealthAndEnergy(int playerSlot, int health, int energy)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdSyncHealthAndEnergy called on server.")) return;
        if (isServer) { CmdSyncHealthAndEnergy(playerSlot, health, energy); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdSyncHealthAndEnergy);
        writer.WritePackedUInt32((uint)playerSlot);
        writer.WritePackedUInt32((uint)health);
        writer.WritePackedUInt32((uint)energy);
        SendCommandInternal(writer, 2, "CmdSyncHealthAndEnergy");
    }

    /// <summary>
    /// The server's broadcast of the same three values, on channel 2 like the command.
    /// </summary>
    public void CallRpcSyncHealthAndEnergy(int playerSlot, int health, int energy)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcSyncHealthAndEnergy called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcSyncHealthAndEnergy);
        writer.WritePackedUInt32((uint)playerSlot);
        writer.WritePackedUInt32((uint)health);
        writer.WritePackedUInt32((uint)energy);
        SendRPCInternal(writer, 2, "RpcSyncHealthAndEnergy");
    }

    /// <summary>
    /// The dead creature goes out as a network reference before the DamageData; a host calls
    /// CmdSyncDeath directly, so there the object is passed as is with no lookup.
    /// </summary>
    public void CallCmdSyncDeath(GameObject deadCreature, DamageData damageData)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdSyncDeath called on server.")) return;
        if (isServer) { CmdSyncDeath(deadCreature, damageData); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdSyncDeath);
        writer.Write(deadCreature);
        Unity.GeneratedNetworkCode._WriteDamageData_None(writer, damageData);
        SendCommandInternal(writer, 1, "CmdSyncDeath");
    }

    /// <summary>
    /// Sent from the server only; the portal, interactor and hash go in the order
    /// InvokeRpcRpcPortalInteraction reads them.
    /// </summary>
    public void CallRpcPortalInteraction(GameObject portalObject, GameObject interactor, NetworkHash128 netHash)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcPortalInteraction called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcPortalInteraction);
        writer.Write(portalObject);
        writer.Write(interactor);
        writer.Write(netHash);
        SendRPCInternal(writer, 1, "RpcPortalInteraction");
    }

    /// <summary>
    /// Nothing is written after CreateWriter; the id is the whole request.
    /// </summary>
    public void CallCmdShowWorldMap()
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdShowWorldMap called on server.")) return;
        if (isServer) { CmdShowWorldMap(); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdShowWorldMap);
        SendCommandInternal(writer, 1, "CmdShowWorldMap");
    }

    /// <summary>
    /// RPC counterpart, also without arguments.
    /// </summary>
    public void CallRpcShowWorldMap()
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcShowWorldMap called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcShowWorldMap);
        SendRPCInternal(writer, 1, "RpcShowWorldMap");
    }

    /// <summary>
    /// The bool written last is revertPrevious; the RPC wrapper puts its cancelSelection flag in
    /// the same place.
    /// </summary>
    public void CallCmdWorldMapSelectSpot(int playerNumber, MapCoordinate spot, bool revertPrevious)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdWorldMapSelectSpot called on server.")) return;
        if (isServer) { CmdWorldMapSelectSpot(playerNumber, spot, revertPrevious); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdWorldMapSelectSpot);
        // The int goes through a uint cast for packing: player number 2 takes one byte and reads
        // back as 2.
        writer.WritePackedUInt32((uint)playerNumber);
        Unity.GeneratedNetworkCode._WriteMapCoordinate_None(writer, spot);
        writer.Write(revertPrevious);
        SendCommandInternal(writer, 1, "CmdWorldMapSelectSpot");
    }

    /// <summary>
    /// Server side of the spot selection: packed player number, coordinate through
    /// _WriteMapCoordinate_None, then the flag.
    /// </summary>
    public void CallRpcWorldMapSelectSpot(int playerNumber, MapCoordinate spot, bool cancelSelection)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcWorldMapSelectSpot called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcWorldMapSelectSpot);
        writer.WritePackedUInt32((uint)playerNumber);
        Unity.GeneratedNetworkCode._WriteMapCoordinate_None(writer, spot);
        writer.Write(cancelSelection);
        SendRPCInternal(writer, 1, "RpcWorldMapSelectSpot");
    }

    /// <summary>
    /// Projectile data goes out on channel 2 through its own writer, which is paired with the
    /// reader in InvokeCmdCmdSpawnProjectileOnClients.
    /// </summary>
    public void CallCmdSpawnProjectileOnClients(NetProjectileData data)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdSpawnProjectileOnClients called on server.")) return;
        if (isServer) { CmdSpawnProjectileOnClients(data); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdSpawnProjectileOnClients);
        Unity.GeneratedNetworkCode._WriteNetProjectileData_PlayerControls(writer, data);
        SendCommandInternal(writer, 2, "CmdSpawnProjectileOnClients");
    }

    /// <summary>
    /// Sends the same data to the clients, on channel 2 like the command.
    /// </summary>
    public void CallRpcSpawnProjectileOnClients(NetProjectileData data)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcSpawnProjectileOnClients called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcSpawnProjectileOnClients);
        Unity.GeneratedNetworkCode._WriteNetProjectileData_PlayerControls(writer, data);
        SendRPCInternal(writer, 2, "RpcSpawnProjectileOnClients");
    }

    /// <summary>
    /// The string array goes through _WriteArrayString_None; a host passes the array straight to
    /// CmdStartCamp.
    /// </summary>
    public void CallCmdStartCamp(string[] campChoices)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdStartCamp called on server.")) return;
        if (isServer) { CmdStartCamp(campChoices); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdStartCamp);
        Unity.GeneratedNetworkCode._WriteArrayString_None(writer, campChoices);
        // A host returns before this line, so the array is serialized only when the command must
        // travel.
        SendCommandInternal(writer, 1, "CmdStartCamp");
    }

    /// <summary>
    /// RPC counterpart carrying the same camp choices array.
    /// </summary>
    public void CallRpcStartCamp(string[] campChoices)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcStartCamp called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcStartCamp);
        Unity.GeneratedNetworkCode._WriteArrayString_None(writer, campChoices);
        SendRPCInternal(writer, 1, "RpcStartCamp");
    }

    /// <summary>
    /// Slot then activity name; on a host the command runs directly with the original string.
    /// </summary>
    public void CallCmdSelectCampActivity(int playerSlot, string activityName)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdSelectCampActivity called on server.")) return;
        if (isServer) { CmdSelectCampActivity(playerSlot, activityName); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdSelectCampActivity);
        writer.WritePackedUInt32((uint)playerSlot);
        // The name is written with the library's string writer and read back by ReadString in the
        // handler.
        writer.Write(activityName);
        SendCommandInternal(writer, 1, "CmdSelectCampActivity");
    }

    /// <summary>
    /// Broadcasts the selection with the same slot-and-name layout.
    /// </summary>
    public void CallRpcSelectCampActivity(int playerSlot, string activityName)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcSelectCampActivity called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcSelectCampActivity);
        writer.WritePackedUInt32((uint)playerSlot);
        writer.Write(activityName);
        SendRPCInternal(writer, 1, "RpcSelectCampActivity");
    }

    /// <summary>
    /// Unselect mirrors select; its first value is named playerNumber but is packed the same way.
    /// </summary>
    public void CallCmdUnselectCampActivity(int playerNumber, string activityName)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdUnselectCampActivity called on server.")) return;
        if (isServer) { CmdUnselectCampActivity(playerNumber, activityName); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdUnselectCampActivity);
        writer.WritePackedUInt32((uint)playerNumber);
        writer.Write(activityName);
        SendCommandInternal(writer, 1, "CmdUnselectCampActivity");
    }

    /// <summary>
    /// RPC counterpart of unselect with the same two fields.
    /// </summary>
    public void CallRpcUnselectCampActivity(int playerNumber, string activityName)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcUnselectCampActivity called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcUnselectCampActivity);
        writer.WritePackedUInt32((uint)playerNumber);
        writer.Write(activityName);
        SendRPCInternal(writer, 1, "RpcUnselectCampActivity");
    }

    /// <summary>
    /// No arguments; on a host CmdAllPlayersSpawnedOnThisClient runs in place.
    /// </summary>
    public void CallCmdAllPlayersSpawnedOnThisClient()
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdAllPlayersSpawnedOnThisClient called on server.")) return;
        if (isServer) { CmdAllPlayersSpawnedOnThisClient(); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdAllPlayersSpawnedOnThisClient);
        SendCommandInternal(writer, 1, "CmdAllPlayersSpawnedOnThisClient");
    }

    /// <summary>
    /// Server-only broadcast without arguments.
    /// </summary>
    public void CallRpcHideLoadingPanelEverywhere()
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcHideLoadingPanelEverywhere called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcHideLoadingPanelEverywhere);
        SendRPCInternal(writer, 1, "RpcHideLoadingPanelEverywhere");
    }

    /// <summary>
    /// The start and end wrappers differ only in id and target method; each sends just the packed
    /// slot on channel 1.
    /// </summary>
    public void CallCmdStartSyncOperation(int playerSlot)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdStartSyncOperation called on server.")) return;
        if (isServer) { CmdStartSyncOperation(playerSlot); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdStartSyncOperation);
        // The only field: a slot of 3 packs into one byte and comes back as 3 after the int cast.
        writer.WritePackedUInt32((uint)playerSlot);
        SendCommandInternal(writer, 1, "CmdStartSyncOperation");
    }

    public void CallCmdEndSyncOperation(int playerSlot)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdEndSyncOperation called on server.")) return;
        if (isServer) { CmdEndSyncOperation(playerSlot); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdEndSyncOperation);
        writer.WritePackedUInt32((uint)playerSlot);
        SendCommandInternal(writer, 1, "CmdEndSyncOperation");
    }

    /// <summary>
    /// The object is written as a network reference; a host instead calls CmdSmashObject with the
    /// object itself.
    /// </summary>
    public void CallCmdSmashObject(GameObject obj)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdSmashObject called on server.")) return;
        if (isServer) { CmdSmashObject(obj); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdSmashObject);
        writer.Write(obj);
        SendCommandInternal(writer, 1, "CmdSmashObject");
    }

    /// <summary>
    /// RPC counterpart carrying the same object reference.
    /// </summary>
    public void CallRpcSmashObject(GameObject obj)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcSmashObject called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcSmashObject);
        writer.Write(obj);
        SendRPCInternal(writer, 1, "RpcSmashObject");
    }

    /// <summary>
    /// Four fields in the order the award handlers read: packed player number, title, packed kills,
    /// packed deaths; a negative count would travel as a large uint and be cast back.
    /// </summary>
    public void CallCmdAwardSelected(int playerNumber, string awardTitle, int kills, int deaths)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdAwardSelected called on server.")) return;
        if (isServer) { CmdAwardSelected(playerNumber, awardTitle, kills, deaths); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdAwardSelected);
        writer.WritePackedUInt32((uint)playerNumber);
        writer.Write(awardTitle);
        // kills and deaths follow the title as two more packed values; swapping them here alone
        // would make the receiver swap kills and deaths.
        writer.WritePackedUInt32((uint)kills);
        writer.WritePackedUInt32((uint)deaths);
        SendCommandInternal(writer, 1, "CmdAwardSelected");
    }

    /// <summary>
    /// Server broadcast of the same award fields.
    /// </summary>
    public void CallRpcAwardSelected(int playerNumber, string awardTitle, int kills, int deaths)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcAwardSelected called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcAwardSelected);
        writer.WritePackedUInt32((uint)playerNumber);
        writer.Write(awardTitle);
        writer.WritePackedUInt32((uint)kills);
        writer.WritePackedUInt32((uint)deaths);
        SendRPCInternal(writer, 1, "RpcAwardSelected");
    }

    /// <summary>
    /// Writes the five dialogue fields in the order InvokeCmdCmdInitializeServerDialogue reads
    /// them; on a host CmdInitializeServerDialogue gets the arguments directly.
    /// </summary>
    public void CallCmdInitializeServerDialogue(string dialogueID, bool restoreCameraModeOnFinished, int playerSlot, GameObject _sourceTarget, NetworkHash128 netHash)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdInitializeServerDialogue called on server.")) return;
        if (isServer) { CmdInitializeServerDialogue(dialogueID, restoreCameraModeOnFinished, playerSlot, _sourceTarget, netHash); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdInitializeServerDialogue);
        writer.Write(dialogueID);
        // The bool sits between the dialogue id and the slot, exactly where the handler calls
        // ReadBoolean.
        writer.Write(restoreCameraModeOnFinished);
        writer.WritePackedUInt32((uint)playerSlot);
        // The source target goes as a network reference; on a host it is passed directly instead.
        writer.Write(_sourceTarget);
        writer.Write(netHash);
        SendCommandInternal(writer, 1, "CmdInitializeServerDialogue");
    }

    /// <summary>
    /// RPC counterpart with the identical five-field layout.
    /// </summary>
    public void CallRpcInitializeServerDialogue(string dialogueID, bool restoreCameraModeOnFinished, int playerSlot, GameObject _sourceTarget, NetworkHash128 netHash)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcInitializeServerDialogue called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcInitializeServerDialogue);
        writer.Write(dialogueID);
        writer.Write(restoreCameraModeOnFinished);
        writer.WritePackedUInt32((uint)playerSlot);
        writer.Write(_sourceTarget);
        writer.Write(netHash);
        SendRPCInternal(writer, 1, "RpcInitializeServerDialogue");
    }

    /// <summary>
    /// Sends the chosen node id as its only field.
    /// </summary>
    public void CallCmdNetDialogueShowNextNode(string nodeID)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdNetDialogueShowNextNode called on server.")) return;
        if (isServer) { CmdNetDialogueShowNextNode(nodeID); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdNetDialogueShowNextNode);
        writer.Write(nodeID);
        SendCommandInternal(writer, 1, "CmdNetDialogueShowNextNode");
    }

    public void CallRpcNetDialogueShowNextNode(string nodeID)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcNetDialogueShowNextNode called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcNetDialogueShowNextNode);
        writer.Write(nodeID);
        SendRPCInternal(writer, 1, "RpcNetDialogueShowNextNode");
    }

    /// <summary>
    /// Server-only; the dialogue id is the only field.
    /// </summary>
    public void CallRpcCloseDialogue(string dialogueID)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcCloseDialogue called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcCloseDialogue);
        writer.Write(dialogueID);
        SendRPCInternal(writer, 1, "RpcCloseDialogue");
    }

    /// <summary>
    /// The open and close arena RPCs each write one Vector2 and are sent from the server only.
    /// </summary>
    public void CallRpcOpenArena(Vector2 position)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcOpenArena called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcOpenArena);
        writer.Write(position);
        SendRPCInternal(writer, 1, "RpcOpenArena");
    }

    public void CallRpcCloseArena(Vector2 position)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcCloseArena called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcCloseArena);
        writer.Write(position);
        SendRPCInternal(writer, 1, "RpcCloseArena");
    }

    /// <summary>
    /// The type goes out as a fixed four-byte int while the two arguments are packed, matching the
    /// reads in InvokeRpcRpcHandleArenaEvent.
    /// </summary>
    public void CallRpcHandleArenaEvent(Vector2 position, RPCType type, int arg1, int arg2)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcHandleArenaEvent called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcHandleArenaEvent);
        writer.Write(position);
        // Cast to int so Write takes the four-byte overload; the ReadInt32 on the other side must
        // match, or the packed ints after it would be misread.
        writer.Write((int)type);
        writer.WritePackedUInt32((uint)arg1);
        writer.WritePackedUInt32((uint)arg2);
        SendRPCInternal(writer, 1, "RpcHandleArenaEvent");
    }

    /// <summary>
    /// Effect spawns use channel 2; the enum is written as a four-byte int, the position as a
    /// Vector3 and the owner slot packed.
    /// </summary>
    public void CallCmdSpawnEffectPrefab(EffectInstance.Type effectType, Vector3 effectPos, int ownerPlayerSlot)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdSpawnEffectPrefab called on server.")) return;
        if (isServer) { CmdSpawnEffectPrefab(effectType, effectPos, ownerPlayerSlot); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdSpawnEffectPrefab);
        writer.Write((int)effectType);
        // The Vector3 is written between the enum and the owner slot, the order the handler reads.
        writer.Write(effectPos);
        writer.WritePackedUInt32((uint)ownerPlayerSlot);
        SendCommandInternal(writer, 2, "CmdSpawnEffectPrefab");
    }

    /// <summary>
    /// Server broadcast of the effect with the same layout and channel.
    /// </summary>
    public void CallRpcSpawnEffectPrefab(EffectInstance.Type effectType, Vector3 effectPos, int ownerPlayerSlot)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcSpawnEffectPrefab called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcSpawnEffectPrefab);
        writer.Write((int)effectType);
        writer.Write(effectPos);
        writer.WritePackedUInt32((uint)ownerPlayerSlot);
        SendRPCInternal(writer, 2, "RpcSpawnEffectPrefab");
    }

    /// <summary>
    /// General carrier: the RPCType picks the action and two packed ints carry its arguments; a
    /// host runs CmdRemoteCall2Integers directly.
    /// </summary>
    public void CallCmdRemoteCall2Integers(RPCType type, int arg1, int arg2)
    {
        if (!Unity.NetworkCalls.CheckOnClient("Command function CmdRemoteCall2Integers called on server.")) return;
        if (isServer) { CmdRemoteCall2Integers(type, arg1, arg2); return; }
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdRemoteCall2Integers);
        writer.Write((int)type);
        writer.WritePackedUInt32((uint)arg1);
        writer.WritePackedUInt32((uint)arg2);
        SendCommandInternal(writer, 1, "CmdRemoteCall2Integers");
    }

    /// <summary>
    /// Server broadcast of the same three fields, read back by InvokeRpcRpcRemoteCall2Integers.
    /// </summary>
    public void CallRpcRemoteCall2Integers(RPCType type, int arg1, int arg2)
    {
        if (!Unity.NetworkCalls.CheckOnServer("RPC Function RpcRemoteCall2Integers called on client.")) return;
        NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Rpc, kRpcRpcRemoteCall2Integers);
        writer.Write((int)type);
        writer.WritePackedUInt32((uint)arg1);
        writer.WritePackedUInt32((uint)arg2);
        SendRPCInternal(writer, 1, "RpcRemoteCall2Integers");
    }
}
