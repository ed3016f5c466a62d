/*
 * On each Damage message, passes the fraction of health lost to the Animator and fires its Damaged
 * trigger. For example, 30 of 120 health left gives 0.75.
 */
using UnityEngine;

public class ShowDamagePercentage : MonoBehaviour {

    void Damage (DamageInfo dInfo) {
        BaseStatsManager bsm = GetComponent<BaseStatsManager>();
        Animator anim = GetComponent<Animator>();

        float percent = 1f - (float)bsm.stats.health / (float)bsm.stats.maxHealth;
        anim.SetFloat("DamagePercent", percent);
        anim.SetTrigger("Damaged");
    }
}
