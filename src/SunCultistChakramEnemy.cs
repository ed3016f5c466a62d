/*
 * Spawns chakrams like the player version, homing back to the caster with the LinearSpawner
 * enabled only at charge level 2. It doesn't override ContinueSkill or DeactivateSkill.
 */
using UnityEngine;

public class SunCultistChakramEnemy : SkillBasicRangedAttack
{
    protected override void SpawnPrefab(BaseMovementManager bmm, GameObject _prefab,
        Vector3 pos, Vector2 dir, DamageInfo dInfo)
    {
        GameObject chakram = (GameObject)GameObject.Instantiate(_prefab, pos, Quaternion.identity);
        HomingProjectileLogic pLogic = chakram.GetComponent<HomingProjectileLogic>();
        pLogic.target = bmm.transform;
        pLogic.ShootProjectile(dir, dInfo, targetBuffs);
        chakram.GetComponent<LinearSpawner>().enabled = bmm.baseStats.ChargeLevel == 2;
    }
}
