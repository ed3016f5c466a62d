/*
 * A charging boss attack that can trail a flame field. Setup initialises the LinearSpawner on the
 * network. The inherited delayed activation switches that spawner on or off according to
 * useFlameField. When the charge continues, the spawner is switched off, hard-stun immunity is
 * restored, the charge collider is hidden and the camera shakes.
 */
using UnityEngine;

public class Humbaba_Charge : SkillChargeMeleeAttack
{
    public bool useFlameField;

	public override void SetupSkill (BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData)
    {
        base.SetupSkill(bmm, aggregateData);
        bmm.GetComponent<LinearSpawner>().InitSpawnOnNetwork();
    }

	public override ActiveSkill ActivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
	{
		// Hard-stun immunity is off while charging and only comes back in ContinueSkill.
		bmm.baseStats.hardStunImmune = false;
		return base.ActivateSkill(bmm);	
	}

    public override void DelayedActivateSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
    {
        if (useFlameField)
        {
            bmm.GetComponent<LinearSpawner>().enabled = true;
        }
        else
        {
            bmm.GetComponent<LinearSpawner>().enabled = false;
        }
        
        base.DelayedActivateSkill(bmm);    
    }

    public override ActiveSkill ContinueSkill(BaseMovementManager bmm, SkillUpgradeAggregateData aggregateData = null)
    {
        if(useFlameField)
        {
            //this may have changed since we first activated the skill
            bmm.GetComponent<LinearSpawner>().enabled = false;
        }

        if(bmm)
            bmm.baseStats.hardStunImmune = true;

		// Hides the charge hitbox once the charge ends.
		bmm.chargeCollider.SetActive(false);

        CameraManager.ShakeCamera(0.3f, 0.3f);
        return base.ContinueSkill(bmm);
	}
}
