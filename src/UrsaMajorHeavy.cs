/*
 * Heavy slam: activation plays the "activate" clip and starts the base melee attack without
 * upgrade data. On continue it spawns a shockwave at the character under the scene parent and
 * shakes the camera. It then damages everything within 3 units of a point attackRange ahead in the
 * facing direction.
 */
using UnityEngine;

public class UrsaMajorHeavy : SkillBasicMeleeAttack
{
    public GameObject shockwavePrefab;

    public override ActiveSkill ActivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        Debug.Log("Heavy attack triggered");
        baseMovementManager.GetComponent<AudioBankManager>().Play("activate");
        return base.ActivateSkill(baseMovementManager, null);
    }

    public override ActiveSkill ContinueSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        GameObject shock = Instantiate(shockwavePrefab);
        shock.transform.parent = SceneParent.InstanceTransform;
        CameraManager.ShakeCamera(0.4F, 0.6F);
        shock.transform.position = baseMovementManager.transform.position;
        Debug.Log("activating");
        Vector2 attackPosition = (Vector2)baseMovementManager.transform.position + Util.ConvertDirectionToVector2(baseMovementManager._direction) * attackRange;
        // The rounded product of attack and damageMultiplier is passed in as baseDamage.
        OnAttackTriggered(baseMovementManager.transform, Mathf.RoundToInt(baseMovementManager.baseStats.stats.GetAttack(type) * damageMultiplier), attackPosition, aggregateData);
        return base.ContinueSkill(baseMovementManager);
    }

    private void OnAttackTriggered(Transform source, int baseDamage, Vector2 attackPosition, SkillUpgradeAggregateData aggregateData = null)
    {
        // Fixed 3-unit radius, independent of attackRadius and upgrades.
        RaycastHit2D[] hits = Physics2D.CircleCastAll(attackPosition, 3F, Vector2.up, 0, layerMask);
        for (int i = 0; i < hits.Length; i++)
        {
            // Knockback is calculated from the caster's position to each target's position.
            DamageInfo dInfo = new DamageInfo(source.GetComponent<BaseMovementManager>(), this, aggregateData);
            dInfo.damageData.sourcePos = source.transform.position;
            dInfo.damageData.targetPos = hits[i].collider.transform.position;
            dInfo.CalcKnockback();
            hits[i].collider.gameObject.SendMessage("Damage", dInfo, SendMessageOptions.DontRequireReceiver);
        }
    }
}
