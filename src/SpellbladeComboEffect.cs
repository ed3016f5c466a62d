/*
 * Counts consecutive attacks. With useBuff set, the third attack inside the combo window applies
 * the base buff stats and starts a repeating after-image spawn on the player. Activate is empty,
 * so stats change only in IncreaseCombo, and Deactivate or being hit undoes them.
 */
using UnityEngine;

public class SpellbladeComboEffect : BuffEffect {

	private const float comboTime = 1; // time in seconds with no attack before the combo resets
	private const float buffTime = 10; // time in seconds that the buff will last

	public bool useBuff = false;
	private bool buffActivated = false;

	private float lastAttackTime = -1f;

	public int comboCount {
		get;
		private set;
	}

	public SpellbladeComboEffect(BuffData data) {
		Init(data);
	}

	public override void Activate(BaseMovementManager bmm) {
		// activated on a combo
	}
	
	public override void Deactivate(BaseMovementManager bmm) {
		PlayerControls player = bmm as PlayerControls;
		player.CancelInvoke("SpawnAfterImage");
		// Undoes stats only if IncreaseCombo applied them, which keeps each apply paired with one
		// removal.
		if(buffActivated) {
			base.Deactivate(bmm);
			buffActivated = false;
		}
	}

	public void IncreaseCombo(BaseMovementManager bmm) {
		// The gap is measured in timer values: a last attack at 5 and a current timer of 3.5 give
		// 5 > 3.5 + 1, which resets the count; the first attack always resets it.
		if(lastAttackTime < 0 || lastAttackTime > timer + comboTime) {
			comboCount = 0;
		}
		comboCount++;
		timer = Mathf.Max(timer, duration);

		PlayerControls player = bmm as PlayerControls;
		if(useBuff && !buffActivated && comboCount >= 3) {
			timer = Mathf.Max(timer, buffTime);
			player.InvokeRepeating("SpawnAfterImage", 0f, 0.05f);
			buffActivated = true;
			base.Activate(bmm);
		}

		lastAttackTime = timer;
	}

	public override DamageInfo ActivateOnDefense(BaseMovementManager bmm, DamageInfo damageInfo) {
		Deactivate(bmm);
		timer = 0;
		return base.ActivateOnDefense(bmm, damageInfo);
	}
}
