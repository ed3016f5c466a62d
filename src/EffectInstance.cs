/*
 * Marks an effect instance as initialized. In networked play, on its first frame, it asks the
 * local player object to spawn the matching effect prefab, but only when this instance's owner
 * slot is the local player's slot.
 */
using UnityEngine;

public class EffectInstance : MonoBehaviour
{
    public enum Type
    {
        ICY_SURFACE,
        SPLIT_ICE_HIT,
        SPLIT_ICE_HIT_SHATTERED,
        ModularArmor,
    }

    public Type type;

    [HideInInspector]
    public bool initialized;

    [HideInInspector]
    public int ownerPlayerSlot = -1;

    void Awake()
    {
        if (GameSync.instance == null)
        {
            // Singleplayer case, mark as initialized immediately
            initialized = true;
        }
    }

    void Update()
    {
        // This runs once, because initialized is set whether or not the spawn call was made.
        if (!initialized)
        {
            if (GameSync.instance != null)
            {
                if (ownerPlayerSlot == GameSync.instance.localPlayerObj.PlayerSlot)
                {
                    GameSync.instance.localPlayerObj.CallCmdSpawnEffectPrefab(type, transform.position, ownerPlayerSlot);
                }
            }

            initialized = true;
        }
    }

}
