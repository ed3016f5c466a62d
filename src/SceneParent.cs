/*
 * Finds every NetworkedObject under the scene root in Awake and activates them in Start, then
 * activates the PlayerManager object. The static InstanceTransform finds the root by its
 * SceneParent tag. The ManageParticleSystemActivation coroutine pauses particle systems far from
 * the camera and resumes near ones, checking a few systems each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SceneParent : MonoBehaviour
{
	private ParticleSystem[] particleSystems;

	private List<NetworkedObject> networkedObjectsToActivate = new List<NetworkedObject>();

	public static Transform InstanceTransform
	{
		get
		{
			GameObject gameObject = GameObject.FindGameObjectWithTag("SceneParent");
			if ((bool)gameObject)
			{
				return gameObject.transform;
			}
			return null;
		}
	}

	private void Awake()
	{
		// Walking transforms finds NetworkedObject components on inactive children too; activating
		// them waits until Start.
		recursiveActivateNetworkedObject(base.transform);
	}

	private void Start()
	{
		foreach (NetworkedObject item in networkedObjectsToActivate)
		{
			if ((bool)item)
			{
				item.gameObject.SetActive(value: true);
			}
		}
		PlayerManager.Instance.gameObject.SetActive(value: true);
	}

	/// <summary>
	/// Depth-first walk that includes this transform itself.
	/// </summary>
	private void recursiveActivateNetworkedObject(Transform tr)
	{
		NetworkedObject component = tr.GetComponent<NetworkedObject>();
		if ((bool)component)
		{
			networkedObjectsToActivate.Add(component);
		}
		if (tr.childCount == 0)
		{
			return;
		}
		for (int i = 0; i < tr.childCount; i++)
		{
			recursiveActivateNetworkedObject(tr.GetChild(i));
		}
	}

	public IEnumerator ManageParticleSystemActivation()
	{
		// The array is filled once, when the coroutine starts; systems destroyed later turn up as
		// null and are skipped.
		particleSystems = GetComponentsInChildren<ParticleSystem>();
		WaitForEndOfFrame wait = new WaitForEndOfFrame();
		int index = 0;
		while (true)
		{
			// Waits frame by frame until a camera manager exists.
			if (!CameraManager.Instance)
			{
				yield return wait;
				continue;
			}
			Vector2 cameraPos = new Vector2(CameraManager.Instance.cameraPos.x, CameraManager.Instance.cameraPos.y);
			int localcount = 0;
			// Up to eleven systems are checked per frame, wrapping around the array, so with 33
			// systems each is checked every third frame. Systems more than 15 units from the
			// camera in x,y pause, closer paused ones resume, and exactly 15 changes nothing.
			while (index < particleSystems.Length && localcount <= 10)
			{
				if (particleSystems[index] == null)
				{
					index++;
					if (index >= particleSystems.Length)
					{
						index = 0;
					}
				}
				else
				{
					float distance = Vector2.Distance(cameraPos, new Vector2(particleSystems[index].transform.position.x, particleSystems[index].transform.position.y));
					if (particleSystems[index].isPlaying && distance > 15f)
					{
						particleSystems[index].Pause();
					}
					else if (particleSystems[index].isPaused && distance < 15f)
					{
						particleSystems[index].Play();
					}
					index++;
					if (index >= particleSystems.Length)
					{
						index = 0;
					}
					if (localcount == 10)
					{
						break;
					}
				}
				localcount++;
			}
			yield return wait;
		}
	}
}
