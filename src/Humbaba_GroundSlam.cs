/*
 * On continuation, spawns a shockwave centred on the "ArenaCenter" object and gives each
 * SpawnedObject on it or its children a magical DamageInfo from the caster, positioned at the
 * shockwave. It then plays the "activate" sound and shakes the camera.
 */
using UnityEngine;

public class Humbaba_GroundSlam : SkillBasicMeleeAttack
{
	public GameObject shockwavePrefab;

    public override ActiveSkill ContinueSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
	{
		GameObject arena = GameObject.Find("ArenaCenter");
		GameObject shockwave = (GameObject)GameObject.Instantiate(shockwavePrefab);
		shockwave.transform.parent = SceneParent.InstanceTransform;
		shockwave.transform.position = arena.transform.position;
		foreach(SpawnedObject so in shockwave.GetComponentsInChildren<SpawnedObject>())
		{
			so.dInfo = new DamageInfo(baseMovementManager.transform, AttackType.Magical, shockwave.transform.position, Vector2.zero, 5);
		}
		PlaySound(baseMovementManager, "activate");
        CameraManager.ShakeCamera(0.3f, 0.3f);
        return base.ContinueSkill(baseMovementManager);
	}
}
