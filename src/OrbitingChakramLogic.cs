/*
 * Moves a chakram that homes like its parent until it comes within orbitDist of its target. It
 * then parents itself to the target and circles it until a fresh lifetime runs out. Once orbiting
 * starts, homing never resumes, and all movement stops while global input access is closed.
 */
using UnityEngine;

public class OrbitingChakramLogic : HomingChakramLogic {

	bool orbitTarget = false;
	public float orbitDist = 1.5f;
	public float orbitSpeed = 500;
	public float orbitTime = 5f;
	
	protected override void Update()
	{

		if(PlayerManager.GetGlobalInputAccess() != InputAccess.AllowAll)
		{
			return;
		}

		if (orbitTarget)
		{
			OrbitTarget();
		}
		else if(target != null && homingStarted && (Vector3.Distance(transform.position, target.position) < orbitDist))
		{
			orbitTarget = true;
			
			// Parenting makes the chakram move with the target between rotation steps.
			transform.parent = target;
			
			// Places the chakram on a ring of radius orbitDist, half a unit above the target, on
			// the side it arrived from.
			transform.position = target.position + Vector3.up*0.5f + (transform.position - target.position).normalized*orbitDist;
			// Resets the lifetime so the orbit lasts orbitTime seconds; at 500 degrees per second,
			// 5 seconds is about seven turns.
			bulletLifeTime = orbitTime;
			t = 0;
		}
		else
		{
			base.Update ();
		}
	}
	
	void OrbitTarget()
	{
		// Rotates about the world z axis, so the orbit lies in the 2D screen plane.
		transform.RotateAround(target.position+Vector3.up*0.5f, Vector3.forward, Time.deltaTime*orbitSpeed); // Time.deltaTime gives us the time between the last frame and the current frame. You can multiply it by any number to speedUp the rotation.
		UpdateBulletLifeTime();
	}
}
