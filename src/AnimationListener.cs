// Watches the Animator beside it and sends OnAnimationFinished to its listeners each time a played state runs to its end.
using System.Collections.Generic;
using UnityEngine;

public class AnimationListener : MonoBehaviour
{
	public List<GameObject> listeners = new List<GameObject>();

	Animator animator;
	bool running;

	void Awake()
	{
		animator = GetComponent<Animator>();
	}

	void Update()
	{
		if (animator == null)
			return;
		// Animator.Play starts a state at normalized time 0; reaching 1 means one full run of it.
		float t = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
		if (t < 1f)
		{
			running = true;
		}
		else if (running)
		{
			running = false;
			listeners.RemoveAll(l => l == null);
			foreach (GameObject listener in listeners.ToArray())
				listener.SendMessage("OnAnimationFinished", SendMessageOptions.DontRequireReceiver);
		}
	}
}
