/*
 * Fireball that explodes when destroyed: it shakes the camera and sends Damage to colliders within
 * radius on explosionLayerMask. It also grants SelfBuff to SelfBuffTarget if that character is
 * within radius plus one unit. The base destroy runs last.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SunCultistSolarPrayerFireball : ProjectileLogic
{
    public LayerMask explosionLayerMask;
    public float radius = 2f;

    public BaseMovementManager SelfBuffTarget { get; set; }
    public BuffData SelfBuff { get; set; }

    protected override void DestroyProjectile()
    {
        CameraManager.ShakeCamera(0.3F, 0.35F);
        RaycastHit2D[] hits = Physics2D.CircleCastAll(transform.position, radius, Vector2.up, 0, explosionLayerMask);
        for (int i = 0; i < hits.Length; i++)
        {
            hits[i].collider.gameObject.SendMessage("Damage", dInfo, SendMessageOptions.DontRequireReceiver);
        }

        if (SelfBuffTarget != null && SelfBuff != null)
        {
            float dist = Vector3.Distance(SelfBuffTarget.transform.position, transform.position);
            // E.g. with radius 2, the caster gets the buff at up to 3 units away.
            if (dist <= radius + 1f)
            {
                SelfBuffTarget.AddActiveEffect(new BuffEffect(SelfBuff, 0f));
            }
        }

        base.DestroyProjectile();
    }
}
