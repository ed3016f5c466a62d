/*
 * A gravity-well hazard that pulls rigidbodies inside its circular trigger toward its centre and
 * damages them on a tick. Init places and activates it, plays its sound and shakes the camera. The
 * trigger callbacks keep the inherited rigidbodies list in step for matching layers, while
 * colliders without a rigidbody are damaged once on entry. FixedUpdate pulls with a force shaped
 * by gravityCurve over distance relative to the radius. Every updateTick seconds it sends Damage
 * and plays a tick. Terminate ends the well once durationTimer passes duration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GravityTest : SpawnedObject
{
	public float gravityForce = 100f;
	public AnimationCurve gravityCurve;
    public float updateTick = 0.5f;
	float updateTimer = 0f;
	float durationTimer = 0f;

    private void Awake()
    {
        col = GetComponent<CircleCollider2D>();
    }

    public void Init(Vector2 targetPos, DamageInfo d)
	{
		transform.position = targetPos;
		col = GetComponent<CircleCollider2D>();
		dInfo = d;
		abm = GetComponent<AudioBankManager>();
		gameObject.SetActive(true);

		abm.Play("activate");
		CameraManager.ShakeCamera(0.15f, 0.35f);
	}

    protected override void Update()
	{
	}

	public override void End()
	{
	}

	public void Terminate(){
		if (durationTimer > duration) {
			durationTimer = 0;
			rigidbodies.Clear ();
			if (abm) {
				abm.Play ("deactivate");
			}
			if (destroyOnFinished) {
				Destroy (gameObject);
			} else {
				gameObject.SetActive (false);
			}
		}
	}

	void OnTriggerEnter2D(Collider2D collider)
	{
		// Tests the layerMask bit at the collider's layer index.
		if ((layerMask.value & (1 << collider.gameObject.layer)) != 0) {
            if (collider.GetComponent<Rigidbody2D>()) {
                rigidbodies.Add (collider.GetComponent<Rigidbody2D>());
			} else {
				collider.SendMessage("Damage", dInfo, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	void OnTriggerExit2D(Collider2D collider)
	{
		if (collider.GetComponent<Rigidbody2D>() && (layerMask.value & (1 << collider.gameObject.layer)) != 0) {
            rigidbodies.Remove (collider.GetComponent<Rigidbody2D>());
		}
	}

	void FixedUpdate(){
		updateTimer += Time.fixedDeltaTime;
		durationTimer += Time.fixedDeltaTime;

		for(int i =0; i < rigidbodies.Count; i++) {
			if (rigidbodies [i] == null) {
				continue;
			}
			Vector3 v = transform.position - rigidbodies [i].transform.position;
			float d = v.magnitude;
			// The curve is sampled at distance over radius: with radius 2, a body 1 unit away
			// samples 0.5. The force vector is not normalized, so it also grows with distance.
			float f = gravityCurve.Evaluate (d / col.radius);
			rigidbodies [i].AddForce ((transform.position - rigidbodies [i].transform.position)  * gravityForce * f);
			if (dInfo != null) {
				dInfo.damageData.impactPosition = dInfo.damageData.targetPos = rigidbodies [i].transform.position;
				dInfo.damageData.impactPosition += new Vector3(UnityEngine.Random.Range (-1f, 1f), UnityEngine.Random.Range (-1f, 1f), 0f) * 0.25f;
				// Damage goes out only in frames past the tick, and the timer resets after the
				// loop, so every body is hit on the same tick.
				if (updateTimer > updateTick) {
					rigidbodies [i].SendMessage ("Damage", dInfo, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
		if (updateTimer > updateTick) {
			if (abm) {
				abm.Play ("tick");
			}
			updateTimer = 0;
		}

		// Bodies destroyed meanwhile are purged after the loop.
		rigidbodies.RemoveAll (rbody => rbody == null);
	}
}
