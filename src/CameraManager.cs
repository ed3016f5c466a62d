// Moves the main camera: it tracks the players through its TrackingCameraTarget, focuses on or locks to a point,
// pans, shakes and plays camera clips, and tells its listeners (SendMessage "OnCameraLerpFinished") when a move ends.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraManager : MonoBehaviour
{
	public static CameraManager Instance;
	// While set, the tracking camera keeps its view inside this world rectangle (an arena's walls).
	public static Rect? TrackingBounds;

	public List<GameObject> listeners = new List<GameObject>();
	public CameraMode mode = CameraMode.Tracking;
	public Transform target;
	public Transform trackingTarget;
	public Vector3 cameraPos;

	public float trackingSpeed = 5f;
	// Players are kept this far inside the edges of the view.
	public float boundsMargin = 0.5f;

	const float ArriveDistance = 0.05f;

	Vector3 lockedPos;
	float speed;
	bool moving;
	bool boundingPaused;
	CameraMode defaultMode = CameraMode.Tracking;
	Vector3 defaultPos;
	float shakeMagnitude, shakeTimeLeft;
	// Shakes use their own generator so that the seeded UnityEngine.Random sequence stays untouched.
	readonly System.Random shakeRandom = new System.Random();

	// Not while the camera catches up with a target out of its view (a party moved away at once): the bounds would pull it back.
	public bool EnforceBounds
	{
		get { return !boundingPaused && mode == CameraMode.Tracking && !moving && GetVectorIntoCameraBounds(Destination()) == Vector2.zero; }
	}

	void Awake()
	{
		Instance = this;
		cameraPos = transform.position;
		speed = trackingSpeed;
		FindTrackingTarget();
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	public void Init()
	{
		FindTrackingTarget();
		// Only a camp sets a default of its own (CampManager.Awake); other levels track the players.
		if (CampManager.Instance == null)
			defaultMode = CameraMode.Tracking;
		if (defaultMode == CameraMode.Tracking)
		{
			mode = CameraMode.Tracking;
			target = trackingTarget;
		}
		TeleportToTarget(mode == CameraMode.Locked ? null : target);
	}

	void FindTrackingTarget()
	{
		if (trackingTarget != null)
			return;
		TrackingCameraTarget tct = FindObjectOfType<TrackingCameraTarget>();
		if (tct == null)
		{
			tct = new GameObject("CameraTrackingTarget").AddComponent<TrackingCameraTarget>();
			tct.tag = "CameraTarget";
			tct.transform.position = new Vector3(cameraPos.x, cameraPos.y, 0f);
			DontDestroyOnLoad(tct.gameObject);
		}
		trackingTarget = tct.transform;
		if (target == null)
			target = trackingTarget;
	}

	void LateUpdate()
	{
		float dt = Time.deltaTime;
		if (mode != CameraMode.Cinematic && mode != CameraMode.Shaking)
		{
			Vector3 goal = Destination();
			cameraPos = Vector3.Lerp(cameraPos, goal, Mathf.Clamp01(speed * dt));
			if (Vector2.Distance(cameraPos, goal) < ArriveDistance)
			{
				cameraPos = goal;
				boundingPaused = false;
				if (moving)
				{
					moving = false;
					NotifyListeners();
				}
			}
		}
		else
		{
			cameraPos = transform.position;
		}

		Vector3 shake = Vector3.zero;
		if (shakeTimeLeft > 0f)
		{
			shakeTimeLeft -= dt;
			double angle = shakeRandom.NextDouble() * 2.0 * System.Math.PI;
			float r = shakeMagnitude * (float)shakeRandom.NextDouble();
			shake = new Vector3(Mathf.Cos((float)angle) * r, Mathf.Sin((float)angle) * r, 0f);
		}
		if (mode != CameraMode.Cinematic)
			transform.position = cameraPos + shake;
	}

	// Where the camera is heading, on the camera's own depth.
	Vector3 Destination()
	{
		Vector3 goal;
		if ((mode == CameraMode.Tracking || mode == CameraMode.Focused) && target != null)
			goal = target.position;
		else
			goal = lockedPos;
		goal.z = transform.position.z;
		if (mode == CameraMode.Tracking && TrackingBounds.HasValue)
			goal = ClampIntoRect(goal, TrackingBounds.Value, HalfView());
		return goal;
	}

	Vector2 HalfView()
	{
		Camera cam = GetComponent<Camera>();
		float halfHeight = cam != null ? cam.orthographicSize : 5f;
		return new Vector2(halfHeight * Screen.width / (float)Screen.height, halfHeight);
	}

	// Keeps a view of the given half size inside rect; a rect smaller than the view centres it.
	static Vector3 ClampIntoRect(Vector3 centre, Rect rect, Vector2 half)
	{
		float x = rect.width <= half.x * 2f ? rect.center.x : Mathf.Clamp(centre.x, rect.xMin + half.x, rect.xMax - half.x);
		float y = rect.height <= half.y * 2f ? rect.center.y : Mathf.Clamp(centre.y, rect.yMin + half.y, rect.yMax - half.y);
		return new Vector3(x, y, centre.z);
	}

	void NotifyListeners()
	{
		listeners.RemoveAll(l => l == null);
		foreach (GameObject listener in listeners.ToArray())
			listener.SendMessage("OnCameraLerpFinished", SendMessageOptions.DontRequireReceiver);
	}

	// The vector that moves a world position back inside the camera's view (zero when it is inside).
	public Vector2 GetVectorIntoCameraBounds(Vector3 position)
	{
		Vector2 half = HalfView() - new Vector2(boundsMargin, boundsMargin);
		Vector2 inside = ClampIntoRect(position, new Rect((Vector2)cameraPos - half, half * 2f), Vector2.zero);
		return inside - (Vector2)position;
	}

	public void PauseCameraBounding()
	{
		boundingPaused = true;
	}

	public void TeleportToTarget(Transform newTarget)
	{
		if (newTarget != null && mode != CameraMode.Locked)
			target = newTarget;
		Vector3 goal = newTarget != null ? newTarget.position : Destination();
		goal.z = transform.position.z;
		cameraPos = goal;
		transform.position = goal;
		if (moving)
		{
			moving = false;
			NotifyListeners();
		}
	}

	public IEnumerator CameraPanToPositionCoroutine(Vector3 position, bool finishEvent)
	{
		SetMode(CameraMode.Locked, position, null, speed > 0f ? speed : trackingSpeed);
		while (moving && mode == CameraMode.Locked)
			yield return null;
		if (finishEvent && EventManager.Instance != null)
			EventManager.OnNormalEventFinished(EventDataType.CameraPanToPosition);
	}

	void SetMode(CameraMode newMode, Vector3 position, Transform newTarget, float newSpeed)
	{
		mode = newMode;
		speed = newSpeed > 0f ? newSpeed : trackingSpeed;
		switch (newMode)
		{
		case CameraMode.Tracking:
		case CameraMode.Focused:
			target = newTarget != null ? newTarget : trackingTarget;
			moving = true;
			break;
		case CameraMode.Locked:
			// A position wins; else the target's current position; else the default spot, or stay put.
			if ((Vector2)position != Vector2.zero)
				lockedPos = position;
			else if (newTarget != null)
				lockedPos = newTarget.position;
			else if (defaultMode == CameraMode.Locked)
				lockedPos = defaultPos;
			else
				lockedPos = cameraPos;
			if (newTarget != null)
				target = newTarget;
			moving = true;
			break;
		default:
			moving = false;
			break;
		}
	}

	public static void SetCameraMode(CameraMode newMode, Vector3 position, Transform newTarget, float newSpeed)
	{
		if (Instance != null)
			Instance.SetMode(newMode, position, newTarget, newSpeed);
	}

	public static void SetCameraDefaultMode(CameraMode newMode, Vector3 position)
	{
		if (Instance == null)
			return;
		Instance.defaultMode = newMode;
		Instance.defaultPos = position;
	}

	public static void ResetCameraMode()
	{
		if (Instance != null)
			Instance.SetMode(Instance.defaultMode, Instance.defaultPos, null, Instance.trackingSpeed);
	}

	public static void ResetCameraTracking()
	{
		if (Instance == null)
			return;
		Instance.FindTrackingTarget();
		TrackingCameraTarget tct = Instance.trackingTarget.GetComponent<TrackingCameraTarget>();
		if (tct != null)
			tct.trackPlayers = true;
		ResetCameraMode();
	}

	public static void ShakeCamera(float magnitude, float duration)
	{
		if (Instance == null)
			return;
		Instance.shakeMagnitude = Instance.shakeTimeLeft > 0f ? Mathf.Max(magnitude, Instance.shakeMagnitude) : magnitude;
		Instance.shakeTimeLeft = Mathf.Max(duration, Instance.shakeTimeLeft);
	}

	public static void CameraPanToPosition(Vector3 position, bool finishEvent)
	{
		if (Instance != null)
			Instance.StartCoroutine(Instance.CameraPanToPositionCoroutine(position, finishEvent));
		else if (finishEvent && EventManager.Instance != null)
			EventManager.OnNormalEventFinished(EventDataType.CameraPanToPosition);
	}

	// Plays a clip on the camera's Animation; the camera stays where the clip leaves it until its mode changes.
	public static void UseCameraAnimation(AnimationClip clip)
	{
		if (Instance == null || clip == null)
			return;
		Instance.mode = CameraMode.Cinematic;
		Animation anim = Instance.GetComponent<Animation>();
		if (anim == null)
			anim = Instance.gameObject.AddComponent<Animation>();
		anim.AddClip(clip, clip.name);
		anim.Play(clip.name);
		Instance.StartCoroutine(Instance.NotifyAfterClip());
	}

	// Clips carry no length here, so the move counts as ended on the next frame.
	IEnumerator NotifyAfterClip()
	{
		yield return null;
		NotifyListeners();
	}
}
