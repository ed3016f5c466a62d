/*
 * On a physical collision with an object tagged with the target tag or "Breakable", while the
 * owner is alive, sends that object a Damage message. The damage is the skill multiplier times the
 * owner's attack for the skill type.
 */
using UnityEngine;

public class DamageColliderManager : MonoBehaviour
{
    public BaseMovementManager bmm;
    public AttackSkillInfo skill;
    public string tagToLookFor = "Enemy";
    public float knockbackForce = 50;

    void OnCollisionEnter2D(Collision2D col)
    {
        if (bmm.baseStats.stats.dead)
            return;
        if (col.gameObject.tag == tagToLookFor || col.gameObject.tag == "Breakable")
        {
            
            // The cast truncates the result, so a multiplier of 1.5 with an attack of 7 deals 10
            // damage.
            int damage = (int)(skill.damageMultiplier * bmm.baseStats.stats.GetAttack(skill.type));
            // The first contact point is used as the impact position.
            Vector2 impactPos = col.contacts[0].point;
            col.gameObject.SendMessage("Damage", new DamageInfo(bmm.transform, skill.type, transform.position, col.transform.position, damage, knockbackForce, impactPos, 0.2f, 0.2f),
                                   SendMessageOptions.DontRequireReceiver);
        }
    }
}
