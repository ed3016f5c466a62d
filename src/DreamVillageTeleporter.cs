/*
 * Passes a return-from-dream-village request on to GraveyardManager.
 */
using UnityEngine;

public class DreamVillageTeleporter : MonoBehaviour
{
    void TeleportBackFromDreamVillage()
    {
        GraveyardManager.Instance.TeleportBackFromDreamVillage();
    }
}
