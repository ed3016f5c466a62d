/*
 * Dash skill: when the character has enough energy and the layer-0 animator state isn't tagged
 * "attack1", it starts the dash animation and pushes the character with a directional force. The
 * push aims at the nearest enemy ahead, or straight along facing if none is found. The dash also
 * moves the character to the "PlayerEvasion" layer and makes it invulnerable, then the base class
 * builds the ActiveSkill. Deactivation goes through PlayerControls.ForceStopDash before the base
 * deactivation.
 */
using System;
using UnityEngine;

public class Dash : BasicSkillInfo
{
    /// <summary>
    /// Force magnitude given to ApplyDirForce and applied for the player's dashTimer duration.
    /// </summary>
    public float dashDirForce = 30;

    public override ActiveSkill ActivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        // The upgrade cost reduction lowers the energy required; e.g. activateCost 20 with
        // reduction 5 needs 15 energy. The energy is only checked here and is not subtracted in
        // this method.
        int energyCost = activateCost - (aggregateData != null ? aggregateData.activeCostReduction : 0);
        if (baseMovementManager.baseStats.stats.Energy >= energyCost)
        {
            // No dash while an "attack1"-tagged state plays; this path returns null without the
            // stamina sound.
            if (!baseMovementManager.animator.GetCurrentAnimatorStateInfo(0).IsTag("attack1"))
            {
                baseMovementManager.baseStats.allowEnergyCharge = false;

                PlayerControls pc = baseMovementManager as PlayerControls;
                pc.dashBeingApplied = true;
                pc.animator.SetBool("DashStop", false);
                pc.animator.SetTrigger("Dash");

                RaycastHit2D hit;
                Vector2 nudgeDirVector = pc.FacingDirection;
                // Circle cast of radius 0.15, up to 10 units along facing, against the Enemy
                // layer. A hit bends the dash toward that enemy's position.
                hit = Physics2D.CircleCast(baseMovementManager.transform.position, .15f, nudgeDirVector, 10, LayerMask.GetMask("Enemy"));
                if (hit.transform != null)
                {
                    nudgeDirVector = (hit.transform.position - baseMovementManager.transform.position).normalized;
                }
                pc.ApplyDirForce(dashDirForce, nudgeDirVector, pc.dashTimer);
                // Clearing movement input keeps held input from acting against the dash force.
                pc.MovementInput = Vector2.zero;
                pc.gameObject.layer = LayerMask.NameToLayer("PlayerEvasion");

                if (pc.footParticles != null)
                {
                    pc.footParticles.emissionRate = 20;
                    pc.footParticles.enableEmission = true;
                    // Switching the particle object off and on restarts its emission.
                    pc.footParticles.gameObject.SetActive(false);
                    pc.footParticles.gameObject.SetActive(true);
                }
                pc.baseStats.allowEnergyCharge = false;

                pc.baseStats.isInvulnerable = true;
                pc.abm.Play(audioBank.GetClip(String.Empty));

                return base.ActivateSkill(baseMovementManager, aggregateData);
            }
            return null;
        }
        UIManager.PlayStaminaNeededSound();
        return null;
    }

    public override void DeactivateSkill(BaseMovementManager baseMovementManager, SkillUpgradeAggregateData aggregateData = null)
    {
        PlayerControls pc = baseMovementManager as PlayerControls;
        pc.ForceStopDash();

        base.DeactivateSkill(baseMovementManager, null);
    }
}
