// The cutscene panel: plays a movie by name over the game, then sends the caller's callback; also holds the black
// screen overlay. Movies are art and here a movie is a blank placeholder of length movieLength seconds.
using System.Collections;
using UnityEngine;

public class CutscenePlayer : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy only while it still points at this panel, so the most
	/// recently awakened panel wins and an older panel's destruction does not clear a newer one.
	/// </summary>
	public static CutscenePlayer Instance;

	public bool moviePlaying;
	public GameObject moviePanel;
	public GameObject blackScreen;
	public Animator animator;
	public float movieLength;

	/// <summary>
	/// Callback target and method come from the latest Play; a new Play overwrites them, so the
	/// earlier caller gets no callback.
	/// </summary>
	GameObject callbackTarget;
	string callbackMethod;
	bool skippable;

	void Awake()
	{
		Instance = this;
		if (animator == null)
			animator = GetComponent<Animator>();
		if (moviePanel != null)
			moviePanel.SetActive(false);
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	void Update()
	{
		// Only a skippable movie that is playing can be skipped. Skipping goes through
		// CutsceneEnded, so the callback is still sent.
		if (!moviePlaying || !skippable || GameManager.Instance == null)
			return;
		MenuInput input = GameManager.GetSystemMenuInput();
		if (input.Confirm || input.Cancel)
			CutsceneEnded();
	}

	public static void PlayMovieTexture(string movieName, GameObject target, string method, bool canSkip = false)
	{
		// Without an active panel, the callback is sent at once so the caller's sequence still
		// moves on.
		if (Instance == null || !Instance.gameObject.activeInHierarchy)
		{
			Debug.LogWarning("CutscenePlayer: no cutscene panel, skipping movie " + movieName);
			if (target != null)
				target.SendMessage(method, SendMessageOptions.DontRequireReceiver);
			return;
		}
		Instance.Play(movieName, target, method, canSkip);
	}

	void Play(string movieName, GameObject target, string method, bool canSkip)
	{
		// Stops the previous RunMovie so its timer cannot end this new movie early.
		StopAllCoroutines();
		callbackTarget = target;
		callbackMethod = method;
		skippable = canSkip;
		moviePlaying = true;
		if (moviePanel != null)
			moviePanel.SetActive(true);
		if (animator != null)
			animator.SetBool("Playing", true);
		Debug.Log("CutscenePlayer: playing movie " + movieName);
		StartCoroutine(RunMovie());
	}

	IEnumerator RunMovie()
	{
		// At least one frame passes, as a movie's first frame would.
		yield return null;
		float elapsed = 0f;
		// Unscaled time keeps the movie running while timeScale is 0. A movieLength of 0 or less
		// ends after the first frame.
		while (elapsed < movieLength)
		{
			elapsed += Time.unscaledDeltaTime;
			yield return null;
		}
		CutsceneEnded();
	}

	public static void CutsceneEnded()
	{
		// Makes repeat calls harmless, for example a skip and the timer ending on the same frame.
		if (Instance == null || !Instance.moviePlaying)
			return;
		Instance.StopAllCoroutines();
		Instance.moviePlaying = false;
		if (Instance.moviePanel != null)
			Instance.moviePanel.SetActive(false);
		if (Instance.animator != null)
			Instance.animator.SetBool("Playing", false);
		GameObject target = Instance.callbackTarget;
		// Cleared before SendMessage, so a callback that starts another movie keeps the new target
		// it sets.
		Instance.callbackTarget = null;
		if (target != null && !string.IsNullOrEmpty(Instance.callbackMethod))
			target.SendMessage(Instance.callbackMethod, SendMessageOptions.DontRequireReceiver);
	}

	public static void SetScreenBlack(bool black)
	{
		if (Instance != null && Instance.blackScreen != null)
			Instance.blackScreen.SetActive(black);
	}
}
