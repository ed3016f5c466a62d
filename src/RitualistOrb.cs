/*
 * Drifts after FollowTarget with a random wobble, turns Ready about 0.17 s after spawning, and
 * destroys itself when used or its target is gone.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class RitualistOrb : MonoBehaviour {
	const float readyTime = 5f / 30f;
	
	public Transform FollowTarget { get; set; }
	public bool Ready { get; private set; }
	private float time;
	
	private Vector2 velocity;
	private Vector2 randomAccel;

	public void Use() {
		Destroy(gameObject);
	}
	
	void Update() {
		if (FollowTarget == null) {
			Destroy(gameObject);
			return;
		}
		
		time += Time.deltaTime;
		if (time >= readyTime) {
			Ready = true;
		}
		
		// The 1 - 0.25^dt weight makes this smoothing decay by the same factor per second at any
		// frame rate.
		randomAccel = randomAccel + 
			(1f - Mathf.Pow(0.25f, Time.deltaTime)) * (UnityEngine.Random.insideUnitCircle - randomAccel);
		
		velocity = velocity + randomAccel * 100f * Time.deltaTime;
		transform.position = Vector2.SmoothDamp(transform.position, FollowTarget.position, ref velocity, 0.25f);
	}
	
}
