// SnowPuppet network members: owner-slot and stamina-heal sync-var properties and serialization.
using UnityEngine;
using UnityEngine.Networking;

public partial class SnowPuppet
{
    /// <summary>
    /// On a host the SetOwner hook runs first. syncVarHookGuard stops a re-entrant set from inside
    /// SetOwner from calling it again. SetSyncVar then stores the value under dirty bit 1.
    /// </summary>
    public int NetworkownerSlot
    {
        get { return ownerSlot; }
        set
        {
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                SetOwner(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(value, ref ownerSlot, 1u);
        }
    }

    public int NetworkStaminaHealAmount
    {
        get { return StaminaHealAmount; }
        // Dirty bit 2, with no hook.
        set { SetSyncVar(value, ref StaminaHealAmount, 2u); }
    }

    /// <summary>
    /// A full write sends both values with no mask. A delta write sends the dirty mask, then only
    /// the flagged values in bit order, and reports a change only when a bit is set.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        if (forceAll)
        {
            writer.WritePackedUInt32((uint)ownerSlot);
            writer.WritePackedUInt32((uint)StaminaHealAmount);
            return true;
        }
        writer.WritePackedUInt32(syncVarDirtyBits);
        if ((syncVarDirtyBits & 1u) != 0u) writer.WritePackedUInt32((uint)ownerSlot);
        if ((syncVarDirtyBits & 2u) != 0u) writer.WritePackedUInt32((uint)StaminaHealAmount);
        return syncVarDirtyBits != 0u;
    }

    /// <summary>
    /// Reads must follow OnSerialize's order. On updates the owner goes through SetOwner, while the
    /// initial state only sets the field.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            ownerSlot = (int)reader.ReadPackedUInt32();
            StaminaHealAmount = (int)reader.ReadPackedUInt32();
            return;
        }
        uint dirtyBits = reader.ReadPackedUInt32();
        // For example, mask 3 reads the owner and then stamina, and mask 2 reads only stamina.
        if ((dirtyBits & 1u) != 0u) SetOwner((int)reader.ReadPackedUInt32());
        if ((dirtyBits & 2u) != 0u) StaminaHealAmount = (int)reader.ReadPackedUInt32();
    }
}
