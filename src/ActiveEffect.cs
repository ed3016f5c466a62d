using UnityEngine;
using UnityEngine.Events;

// Something running on a character for a while (buff, skill state): counts its time and ticks down each frame.
public class ActiveEffect
{
	public string id;
	public float timer;
	public float duration;
	public float tick;
	public bool useTimer;
	public bool useTickTimer;
	public bool hiddenFromUI;
	public GameObject particle;

	public UnityEvent updateEvent = new UnityEvent();
	public UnityEvent deactivateEvent = new UnityEvent();

	private float tickTimer;

	public ActiveEffect() {}

	public virtual void Activate(BaseMovementManager bmm)
	{
	}

	public virtual void Deactivate(BaseMovementManager bmm)
	{
		if(particle)
			Object.Destroy(particle);
		deactivateEvent.Invoke();
	}

	// called every tick seconds while a tick is set; true ends the effect
	public virtual bool ActivateOnTick(BaseMovementManager bmm)
	{
		return false;
	}

	// counts the timer and the tick down; true when the effect has run out
	public virtual bool CheckTimer(BaseMovementManager bmm)
	{
		bool expired = false;

		if(tick > 0)
		{
			tickTimer += Time.deltaTime;
			while(tickTimer >= tick && !expired)
			{
				tickTimer -= tick;
				expired = ActivateOnTick(bmm);
			}
		}

		if(useTimer)
		{
			timer -= Time.deltaTime;
			updateEvent.Invoke();
			if(timer <= 0)
				expired = true;
		}

		return expired;
	}

	public virtual DamageInfo ActivateOnDefense(BaseMovementManager bmm, DamageInfo damageInfo)
	{
		return damageInfo;
	}

	// a newer copy of the same effect was applied: restart the clock
	public virtual void Refresh(ActiveEffect newer)
	{
		if(newer == null)
		{
			return;
		}
		duration = newer.duration;
		timer = Mathf.Max(timer, newer.timer);
		if(newer.useTimer)
		{
			useTimer = true;
		}
		updateEvent.Invoke();
	}
}
