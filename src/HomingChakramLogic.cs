/*
 * After the base update, each frame adds to flight time. Once homingDelay has passed, it locks on
 * once: to the preset target, or else to the nearest collider on layerName within searchRadius. It
 * then bends its velocity toward that target.
 */
using UnityEngine;

// A chakram that flies straight for a moment, then picks the nearest foe and homes in on it.
public class HomingChakramLogic : ProjectileLogic
{
	public Transform target;
	public bool homingStarted;
	public float homingDelay = 0.25f;
	public float searchRadius = 6f;
	public float turnRate = 6f;

	private float flightTime;

	protected override void Update()
	{
		base.Update();

		if(dInfo == null || GameManager.pausedai)
		{
			return;
		}

		flightTime += Time.deltaTime;
		if(!homingStarted && flightTime >= homingDelay)
		{
			homingStarted = true;
			// The search runs only once. If nothing is in range, the chakram keeps flying
			// straight.
			if(target == null)
				target = FindNearestTarget();
		}

		Rigidbody2D body = GetComponent<Rigidbody2D>();
		if(homingStarted && target != null && body != null)
		{
			Vector2 toTarget = (Vector2)(target.position - transform.position);
			float speedNow = Mathf.Max(body.velocity.magnitude, 1f);
			// It turns turnRate × deltaTime of the way each frame, for example 6 × 0.016 ≈ 0.1.
			// The speed floor of 1 keeps a stalled chakram moving.
			Vector2 heading = Vector2.Lerp(body.velocity.normalized, toTarget.normalized, turnRate * Time.deltaTime).normalized;
			body.velocity = heading * speedNow;
		}
	}

	Transform FindNearestTarget()
	{
		Transform best = null;
		float bestDist = float.MaxValue;
		foreach(Collider2D col in Physics2D.OverlapCircleAll(transform.position, searchRadius, LayerMask.GetMask(layerName)))
		{
			float d = Vector2.Distance(transform.position, col.transform.position);
			if(d < bestDist)
			{
				bestDist = d;
				best = col.transform;
			}
		}
		return best;
	}
}
