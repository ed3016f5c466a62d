/*
 * Shows an enemy's health as a bar that registers itself with the parent's BaseStatsManager and
 * stays hidden until the first update. Each UpdateHealthBar sets a target ratio and restarts the
 * health fill coroutine, which in turn restarts the damage fill coroutine. The damage bar trails
 * behind the health bar and hides the whole bar once it reaches zero. Tick marks split the bar
 * into segments whose size grows with player count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EnemyHealthBar : MonoBehaviour
{
	private BaseStatsManager bsm;
	public Image healthBar;
	public Image damageBar;
	private bool healthBarIsLerping;
	public RectTransform tickPrefab;
	public int tickInterval = 10;
	private List<RectTransform> ticks = new List<RectTransform>();
	/// <summary>
	/// The ratio both coroutines move toward; DamageBarLerp reads it every frame, so a new update
	/// while it runs changes where it ends.
	/// </summary>
	private float targetRatio = 1f;

	private void Start()
	{
		this.bsm = base.transform.parent.GetComponent<BaseStatsManager>();
		if (this.bsm)
		{
			this.bsm.healthBar = this;
		}
		base.gameObject.SetActive(false);
	}

	public void HideHealthBar()
	{
		this.healthBarIsLerping = false;
		base.StopAllCoroutines();
		base.gameObject.SetActive(false);
	}

	public void UpdateHealthBar(int current, int max)
	{
		float ratio = (float)current / (float)max;
		if (!base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(true);
		}
		this.targetRatio = ratio;
		base.StopCoroutine("HealthBarLerp");
		base.StartCoroutine("HealthBarLerp");
		// One tick per tickInterval * PlayerCount health, leaving out the full end: max 100,
		// interval 10 and two players give 99 / 20 = 4 ticks, at 20, 40, 60 and 80 percent of the
		// bar width.
		int tickCount = (max - 1) / (this.tickInterval * PlayerManager.PlayerCount);
		while (this.ticks.Count < tickCount)
		{
			RectTransform rectTransform = global::UnityEngine.Object.Instantiate<RectTransform>(this.tickPrefab);
			rectTransform.SetParent(base.transform);
			rectTransform.localScale = Vector3.one;
			this.ticks.Add(rectTransform);
		}
		float x = this.healthBar.rectTransform.sizeDelta.x;
		float left = -x / 2f;
		for (int i = 0; i < tickCount; i++)
		{
			this.ticks[i].localPosition = new Vector3(left + x * ((float)(i + 1) * (float)this.tickInterval * PlayerManager.PlayerCount) / (float)max, 0f, 0f);
		}
	}

	private IEnumerator HealthBarLerp()
	{
		float timer = 0f;
		// With duration 0 the loop body never runs and the fill is set straight to targetRatio
		// below.
		float duration = 0f;
		float startRatio = this.healthBar.fillAmount;
		this.healthBarIsLerping = true;
		while (timer < duration)
		{
			timer += Time.deltaTime;
			this.healthBar.fillAmount = Mathf.Lerp(startRatio, this.targetRatio, timer / duration);
			yield return null;
		}
		this.healthBar.fillAmount = this.targetRatio;
		this.healthBarIsLerping = false;
		base.StopCoroutine("DamageBarLerp");
		base.StartCoroutine("DamageBarLerp");
		yield break;
	}

	private IEnumerator DamageBarLerp()
	{
		float timer = 0f;
		float duration = 0.25f;
		float startRatio = this.damageBar.fillAmount;
		// Waits until the health bar has settled and then one more second, so the lost chunk stays
		// visible before shrinking over 0.25 seconds.
		while (this.healthBarIsLerping)
		{
			yield return null;
		}
		yield return new WaitForSeconds(1f);
		while (timer < duration)
		{
			timer += Time.deltaTime;
			this.damageBar.fillAmount = Mathf.Lerp(startRatio, this.targetRatio, timer / duration);
			yield return null;
		}
		this.damageBar.fillAmount = this.targetRatio;
		if (this.damageBar.fillAmount == 0f)
		{
			this.HideHealthBar();
		}
		yield break;
	}
}
