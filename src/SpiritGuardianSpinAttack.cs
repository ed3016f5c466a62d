/*
 * Damages players who touch the Spirit Guardian's spin-attack trigger by sending them a Damage
 * message. The amount comes from the owner's attack stat scaled by the skill, and the knockback
 * and the two pause times come from the public fields.
 */
using UnityEngine;

public class SpiritGuardianSpinAttack : MonoBehaviour
{

    public AttackType attackType;
    public BaseStatsManager bsm;
    public AttackSkillInfo skill;

    public int damage = 20;
    public float knockback = 1200;
    public float hurtPause = 0.3f;
    public float stunPause = 1.0f;

    void OnTriggerEnter2D(Collider2D col)
    {
        // Until both bsm and skill are assigned, contacts are ignored.
        if (bsm == null || skill == null)
        {
            return;
        }
        if (col.tag == "Player")
        {
            // The damage is floor(GetAttack(attackType) × damageMultiplier), so an attack of 25
            // with a multiplier of 1.5 gives 37. The parent transform is named as the source, and
            // a target with no Damage receiver raises no error.
            col.SendMessage("Damage", new DamageInfo(transform.parent,
                                                     attackType,
                                                     transform.position,
                                                     col.transform.position,
                                                     Mathf.FloorToInt(bsm.stats.GetAttack(attackType) * skill.damageMultiplier),
                                                     knockback,
                                                     transform.position,
                                                     hurtPause,
                                                     stunPause,
                                                     true,
                                                     true), SendMessageOptions.DontRequireReceiver);
        }
    }
}
