/*
 * Turns a hit on a shield into a zero-damage hit on the shield's owner and knocks the attacker
 * back.
 */
using UnityEngine;

public class ShieldColliderManager : MonoBehaviour
{
    public BaseStatsManager bsm;

    void Damage(DamageInfo dInfo)
    {
        // This sets the caller's own DamageInfo to zero damage, so the hit still reaches bsm
        // without lowering health.
        dInfo.damageData.damageAmount = 0;
        bsm.SendMessage("Damage", dInfo, SendMessageOptions.DontRequireReceiver);

        PlayerControls owner = dInfo.SourcePlayerControls;

        // The force points from the shield towards the attacker and has a magnitude of 1000.
        Vector2 knockback = (Vector2)(owner.transform.position - gameObject.transform.position).normalized * 1000f;

        owner.gameObject.SendMessage("Knockback", knockback);
    }
}
