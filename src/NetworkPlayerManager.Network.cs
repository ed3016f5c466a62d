// NetworkPlayerManager network members: the slot sync-var property and serialization.
using UnityEngine;
using UnityEngine.Networking;

public partial class NetworkPlayerManager
{
    public int Networkslot
    {
        get { return slot; }
        set
        {
            // When this process is both host and local client, the hook runs here first. The guard
            // stops the hook from running again if it sets Networkslot itself. SetSyncVar then
            // stores the value and marks dirty bit 1.
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                OnChangeSlot(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(value, ref slot, 1u);
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        if (forceAll)
        {
            writer.WritePackedUInt32((uint)slot);
            return true;
        }
        // A delta write sends the dirty mask first and the slot only when bit 1 is set. It returns
        // false when nothing changed.
        writer.WritePackedUInt32(syncVarDirtyBits);
        if ((syncVarDirtyBits & 1u) != 0u) writer.WritePackedUInt32((uint)slot);
        return syncVarDirtyBits != 0u;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            // The initial state assigns the field directly without running OnChangeSlot; later
            // updates hand the new value to the hook instead.
            slot = (int)reader.ReadPackedUInt32();
            return;
        }
        uint dirtyBits = reader.ReadPackedUInt32();
        if ((dirtyBits & 1u) != 0u) OnChangeSlot((int)reader.ReadPackedUInt32());
    }
}
