/*
 * A charge that, once attached to a target, scans each update for trigger-layer colliders inside a
 * radius slightly smaller than its trigger radius. On the first hit it damages everything within
 * the full radius and asks for the charge to be activated.
 */
using UnityEngine;

public class SongweaverChargeImpact : SongweaverCharge
{
    private bool usedUp = false;
    private const float triggerBuffer = 0.5f;

    protected override void OnChargeEffectUpdate()
    {
        if (IsControlledHere && !usedUp)
        {
            // A zero-distance circle cast acts as an overlap test; with TriggerRadius 2 it detects
            // at 1.5 but damages at 2.
            var hitMobs = Physics2D.CircleCastAll(transform.position, TriggerRadius - triggerBuffer, Vector2.up, 0, TriggerLayerMask);
            if (hitMobs.Length > 0)
            {
                // usedUp is set before DoImpact so the impact fires at most once on this instance.
                usedUp = true;
                DoImpact();
            }
        }
    }

    private void DoImpact()
    {
        var hitMobs = Physics2D.CircleCastAll(transform.position, TriggerRadius, Vector2.up, 0, TriggerLayerMask); // jank magic numbers
        foreach (var hit in hitMobs)
        {
            // The same DamageInfo object is filled in again for each hit before it is sent. Player
            // number 1 becomes slot 0.
            DamageInfo.damageData.damageSourcePlayerSlot = Target.GetComponent<PlayerControls>().playerNumber - 1;
            DamageInfo.damageData.sourcePos = transform.position;
            DamageInfo.damageData.targetPos = hit.collider.transform.position;
            DamageInfo.damageData.impactPosition = hit.point;
            DamageInfo.CalcKnockback();
            hit.collider.gameObject.SendMessage("Damage", DamageInfo, SendMessageOptions.DontRequireReceiver);
        }

        SongweaverChargeRemote.ChargeActivate(this);
    }
}
