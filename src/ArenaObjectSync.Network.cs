// ArenaObjectSync network members: position and active-state sync-var properties and serialization.
using UnityEngine;
using UnityEngine.Networking;

public partial class ArenaObjectSync
{
    /// <summary>
    /// Sync-var property for pos on dirty bit 1: on a host with a local client the SetPosition hook
    /// runs first, with the guard stopping re-entry, then SetSyncVar stores the value and marks the
    /// bit.
    /// </summary>
    public Vector3 Networkpos
    {
        get { return pos; }
        set
        {
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                SetPosition(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(value, ref pos, 1u);
        }
    }

    /// <summary>
    /// Same pattern for isActive on dirty bit 2, with SetActive as the hook.
    /// </summary>
    public bool NetworkisActive
    {
        get { return isActive; }
        set
        {
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                SetActive(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(value, ref isActive, 2u);
        }
    }

    /// <summary>
    /// A full write sends both values with no mask; otherwise a packed dirty mask comes first and
    /// only flagged fields follow, e.g. mask 3 writes pos then isActive.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        if (forceAll)
        {
            writer.Write(pos);
            writer.Write(isActive);
            return true;
        }
        writer.WritePackedUInt32(syncVarDirtyBits);
        if ((syncVarDirtyBits & 1u) != 0u) writer.Write(pos);
        if ((syncVarDirtyBits & 2u) != 0u) writer.Write(isActive);
        return syncVarDirtyBits != 0u;
    }

    /// <summary>
    /// Reads follow the write order; initial state sets the fields directly, while updates pass
    /// through SetPosition and SetActive.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            pos = reader.ReadVector3();
            isActive = reader.ReadBoolean();
            return;
        }
        uint dirtyBits = reader.ReadPackedUInt32();
        if ((dirtyBits & 1u) != 0u) SetPosition(reader.ReadVector3());
        if ((dirtyBits & 2u) != 0u) SetActive(reader.ReadBoolean());
    }
}
