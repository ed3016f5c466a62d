/*
 * Deactivate restarts one named coroutine, so each call replaces any pending delay instead of
 * adding another.
 */
using UnityEngine;
using System.Collections;

// Switches its object off after a delay.
public class DelayedDeactivate : MonoBehaviour
{
	public void Deactivate(float delay)
	{
		// A coroutine cannot start on an inactive object.
		if(!gameObject.activeInHierarchy)
		{
			return;
		}
		StopCoroutine("DeactivateAfter");
		StartCoroutine("DeactivateAfter", delay);
	}

	IEnumerator DeactivateAfter(float delay)
	{
		if(delay > 0)
			yield return new WaitForSeconds(delay);
		gameObject.SetActive(false);
	}
}
