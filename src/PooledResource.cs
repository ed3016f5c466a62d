/*
 * Self-deactivating effect object: its GameObject switches off lifeTime seconds after Start, or
 * after ResetResource clears and replays its child particle systems.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PooledResource : MonoBehaviour
{
	
	public float lifeTime = 1;

	void Start ()
	{
		StartCoroutine (delayedDeactivate ());
	}

	public void ResetResource ()
	{
		ParticleSystem[] partSystems = GetComponentsInChildren<ParticleSystem> ();
		foreach (ParticleSystem ps in partSystems) {
			ps.Clear ();
			ps.Play ();
		}
		StartCoroutine (delayedDeactivate ());
	}

	IEnumerator delayedDeactivate ()
	{
		yield return new WaitForSeconds (lifeTime);

		gameObject.SetActive (false);
	}
}
