/*
 * Skill that pre-creates maxBlood inactive blood fields under SceneParent and pools them by id on
 * the owner. On activation with enough energy it plays the attack animation, spends activateCost,
 * picks an inactive field or recycles the oldest, places it attackRange ahead of the owner's
 * facing direction, initializes it with damage info and a modifier, then applies self buffs. The
 * delayed step shakes the camera and calls the base without upgrade data.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class WitchBloodFieldSkill : AttackSkillInfo
{
    public int maxBlood = 2;
    public float damageModifier = 0.5f;
    
    #region Initialization
    public override void SetupSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData)
    {
        base.SetupSkill(baseMovementManager, aggregateData);
        // The upgrade prefab wins only when present and its priority is lower: upgrade priority 1
        // against skill priority 2 picks the upgrade prefab.
        GameObject prefabToUse = aggregateData != null && aggregateData.prefab != null && aggregateData.prefabPriority < prefabPriority ? 
            aggregateData.prefab : prefab;

        List<GameObject> prefabList = new List<GameObject>();
        for (int i = 0; i < maxBlood; i++)
        {
            GameObject newPrefab = UnityEngine.Object.Instantiate(prefabToUse, baseMovementManager.transform.position, Quaternion.identity);
            // An inactive field is treated as free by ActivateSkill.
            newPrefab.SetActive(false);
            // Parented to SceneParent rather than the owner, so placed fields stay put when the
            // owner moves.
            newPrefab.transform.parent = SceneParent.InstanceTransform;

            prefabList.Add(newPrefab);
        }

        // Dictionary.Add throws on an existing key, so setup runs once per owner and id.
        baseMovementManager.skillObjPool.Add(id, prefabList);
    }
    #endregion

    #region Activation
    public override ActiveSkill ActivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        if (baseMovementManager.baseStats.stats.Energy >= activateCost)
        {
            // Reads the animation index at the current position and then advances it by one.
            baseMovementManager.animator.SetInteger("SkillNumber", skillAnimationIndexList[currentAnimationIndex++]);
            baseMovementManager.animator.SetTrigger("Attack");
            baseMovementManager.baseStats.stats.Energy -= activateCost;

            Dictionary<string, List<GameObject>> objPool = baseMovementManager.skillObjPool;
            if (objPool != null && objPool.ContainsKey(id))
            {
                // Find a free blood, or take one
                WitchBloodField bloodPrefab = null;
                foreach (GameObject g in objPool[id])
                {
                    if (!g.activeSelf)
                    {
                        bloodPrefab = g.GetComponent<WitchBloodField>();
                        break;
                    }
                }

                // With fields A and B both active, A is reused and the list becomes B, A, so the
                // next recycle takes B.
                if (bloodPrefab == null)
                {
                    // Take first prefab, and move it to end
                    bloodPrefab = objPool[id][0].GetComponent<WitchBloodField>();
                    objPool[id].Remove(bloodPrefab.gameObject);
                    objPool[id].Add(bloodPrefab.gameObject);
                }
                
                // Example: owner at (1,1) facing (1,0) with attackRange 2 spawns the field at
                // (3,1).
                Vector2 spawnPoint = (Vector2)baseMovementManager.transform.position + 
                                              baseMovementManager._direction.ConvertDirectionToVector2() 
                                              * attackRange;
                DamageInfo dInfo = new DamageInfo(baseMovementManager, this);
                bloodPrefab.gameObject.transform.position = spawnPoint;
                // Example: base 0.5 plus an upgrade bonus of 0.25 gives 0.75.
                float modifier = damageModifier + (aggregateData != null ? aggregateData.damageMultiplierBonus : 0);
                bloodPrefab.Init(attackRadius, dInfo, modifier);

                ActivateBuffs(baseMovementManager, selfBuffs);
            }
        }

        // Returned even when energy was short or no pool entry existed.
        return new ActiveSkill(id, 10);
    }

#endregion
    #region Delayed
    public override void DelayedActivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
    {
        CameraManager.ShakeCamera(0.3f, 0.35f);
        base.DelayedActivateSkill(bmm, null);
    }
    #endregion
}
