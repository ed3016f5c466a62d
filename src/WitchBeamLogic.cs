/*
 * Keeps a beam object pinned to its caster and turned along beamDirection, which eases towards a
 * target direction the caller can reset every frame. On an attack it casts a circle along that
 * same beamDirection, so hits follow the beam as drawn. ShowBeam snaps both directions at once,
 * Update swings one towards the other at turnRate, and Orient turns the transform to match.
 */
using UnityEngine;
using System.Collections.Generic;

// The witch's beam: a line from the caster that turns towards the aim and hurts everything along it.
public class WitchBeamLogic : MonoBehaviour
{
	public int playerNumber;
	public Transform startPointObject;
	public Vector2 beamDirection = Vector2.right;
	public float beamLength = 8f;
	public float turnRate = 8f;				// how fast the beam swings to the aim
	public LayerMask damageLayerMask;		// empty means the "Enemy" layer

	private List<Vector2> widthLevels = new List<Vector2>();	// per charge level: width at start (x) and end (y)
	private Vector2 targetDirection = Vector2.right;

	public Vector2 TargetDirection
	{
		set
		{
			// A near-zero aim is ignored, so the beam keeps turning towards the last real aim.
			if(value.sqrMagnitude > 0.0001f)
				targetDirection = value.normalized;
		}
	}

	public void SetWidthLevels(List<Vector2> levels)
	{
		widthLevels = levels != null ? new List<Vector2>(levels) : new List<Vector2>();
	}

	public void ShowBeam(Vector3 start, Vector2 direction)
	{
		transform.position = start;
		if(direction.sqrMagnitude > 0.0001f)
			beamDirection = targetDirection = direction.normalized;
		gameObject.SetActive(true);
		Orient();
	}

	public void HideBeam()
	{
		gameObject.SetActive(false);
	}

	void Update()
	{
		if(startPointObject != null)
			transform.position = startPointObject.position;
		// The Lerp fraction is turnRate times the frame time: at 8 and 0.016 s the beam closes
		// about 13% of the gap each frame.
		beamDirection = Vector2.Lerp(beamDirection, targetDirection, turnRate * Time.deltaTime).normalized;
		// Opposite directions can lerp to almost zero length; the beam then snaps straight to the
		// target.
		if(beamDirection.sqrMagnitude < 0.0001f)
			beamDirection = targetDirection;
		Orient();
	}

	void Orient()
	{
		transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(beamDirection.y, beamDirection.x) * Mathf.Rad2Deg);
	}

	// the width of the beam at the caster's current charge level
	float CurrentWidth()
	{
		if(widthLevels.Count == 0)
		{
			return 0.5f;
		}
		int level = 0;
		BaseStatsManager stats = startPointObject != null ? startPointObject.GetComponent<BaseStatsManager>() : null;
		if(stats != null)
		{
			// The caster's charge level is clamped into the list, so a level past the end uses the
			// last entry.
			level = Mathf.Clamp(stats.ChargeLevel, 0, widthLevels.Count - 1);
		}
		// The wider end's width is taken, so the cast covers the whole beam.
		return Mathf.Max(widthLevels[level].x, widthLevels[level].y);
	}

	public void OnAttackTriggered(DamageInfo dInfo)
	{
		if(dInfo == null)
		{
			return;
		}

		Vector2 start = startPointObject != null ? (Vector2)startPointObject.position : (Vector2)transform.position;
		int mask = damageLayerMask.value != 0 ? damageLayerMask.value : LayerMask.GetMask("Enemy");
		RaycastHit2D[] hits = Physics2D.CircleCastAll(start, CurrentWidth() / 2f, beamDirection, beamLength, mask);

		List<GameObject> hitObjects = new List<GameObject>();
		foreach(RaycastHit2D hit in hits)
		{
			GameObject victim = hit.collider.gameObject;
			// A victim with several colliders appears in several hits, but it is damaged only once
			// per attack.
			if(hitObjects.Contains(victim))
			{
				continue;
			}
			hitObjects.Add(victim);

			DamageInfo d = new DamageInfo(dInfo.damageData);
			d.damageData.sourcePos = start;
			d.damageData.targetPos = victim.transform.position;
			d.damageData.impactPosition = hit.point;
			d.CalcKnockback();
			victim.SendMessage("Damage", d, SendMessageOptions.DontRequireReceiver);
		}
	}
}
