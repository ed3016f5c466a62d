using UnityEngine;

// A projectile that flies out, then turns towards its target (a thrown chakram comes back to its thrower).
public class HomingProjectileLogic : ProjectileLogic
{
	public Transform target;
	public float homingDelay = 0.3f;	// seconds of straight flight before turning
	public float turnRate = 4f;			// how fast the heading swings to the target
	public float catchDistance = 0.3f;	// reaching the target this close ends the flight

	private float flightTime;
	private Rigidbody2D body;

	protected override void Awake()
	{
		base.Awake();
		body = GetComponent<Rigidbody2D>();
	}

	void FixedUpdate()
	{
		if(dInfo == null || target == null || body == null || GameManager.pausedai)
		{
			return;
		}

		flightTime += Time.deltaTime;
		if(flightTime < homingDelay)
		{
			return;
		}

		Vector2 toTarget = (Vector2)(target.position - transform.position);
		if(toTarget.magnitude < catchDistance)
		{
			DestroyProjectile();
			return;
		}

		float speedNow = Mathf.Max(body.velocity.magnitude, 1f);
		Vector2 heading = Vector2.Lerp(body.velocity.normalized, toTarget.normalized, turnRate * Time.deltaTime).normalized;
		body.velocity = heading * speedNow;
		transform.localEulerAngles = new Vector3(0, 0, Mathf.Atan2(heading.y, heading.x) * Mathf.Rad2Deg);
	}
}
