/*
 * Runs a loading screen. It keeps its whole hierarchy across the scene change, loads the target
 * scene asynchronously, fills a progress bar, then fades out and destroys the screen. The bar's
 * first half follows the scene load with activation held, and the screen stays at least until 5.1
 * s after level load. After activation the bar climbs from 0.45 to 1 with the ResourceLoader
 * counter. Once past 0.9 with loading finished, FadeAndDestroy fades the CanvasGroup over a second
 * and restarts the graveyard reset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.Network;

public class LoadNextScene : MonoBehaviour {
	public Image progressBar;
    public Animator splashAnimator;
    public GameObject splashLogo1;
    public GameObject splashLogo2;

	void Start () {
		// Walks to the top parent, because DontDestroyOnLoad applies to root objects.
		Transform root = transform.parent;
		while (root.parent != null) {
			root = root.parent;
		}
		DontDestroyOnLoad(root.gameObject);

		// The splash is skipped during initial sync or after a reset, and the reset flag is
		// cleared so it fires once.
		if (GameSync.gameState == GameSync.GameState.INITIAL_SYNCH ||
            (PlayerPrefs.HasKey("hasGameBeenReset") && PlayerPrefs.GetInt("hasGameBeenReset") > 0)) {
            // If this is a new session
            PlayerPrefs.SetInt("hasGameBeenReset", 0);
            PlayerPrefs.Save();

            splashAnimator.enabled = false;
            splashLogo1.SetActive(false);
            splashLogo2.SetActive(false);
        }

        Application.backgroundLoadingPriority = ThreadPriority.High;
		if (UIManager.Instance != null) {
			UIManager.Instance.gameObject.SetActive(false);
		}
		StartCoroutine (LoadAScene());
	}

	IEnumerator LoadAScene(){
		if (GameSync.instance != null) {
			LobbyPlayerList._instance.UpdatePlayerManagerList ();
		}
		GameObject gameManagerInstance = null;

		progressBar.fillAmount = 0.0f;
		yield return new WaitForSeconds (0.1f);
        int refreshRate = Screen.currentResolution.refreshRate;
        Application.targetFrameRate = refreshRate;
		print ("Setting target frame rate to " + refreshRate);
		QualitySettings.vSyncCount = SettingsManager.GetVerticalSync () ? 1 : 0;

		AsyncOperation loading = null;
        // An empty levelToLoad falls back to the Graveyard scene.
        if (GameManager.levelToLoad != string.Empty) {
			Debug.Log ("Game Manager: setting level is loading to false");
			GameManager.LevelIsLoading = false;
			loading = SceneManager.LoadSceneAsync (GameManager.levelToLoad);
			// With activation held, Unity's progress stops at 0.9, which is why the loop below
			// waits for 0.9.
			loading.allowSceneActivation = false;
		} else {
			loading = SceneManager.LoadSceneAsync ("Graveyard");
			loading.allowSceneActivation = false;
		}


		float targetProgress = 0f;
		float elapsedTime = 0f;
		float previousTime = Time.timeSinceLevelLoad;
		while (Time.timeSinceLevelLoad < 5.1f || loading.progress < 0.9f) {
			yield return null;
			// Halving maps load progress onto the bar's first half: 0.9 gives 0.45, where the
			// second phase starts. Resetting elapsedTime makes each new target ease in, reaching
			// it within about a second.
			if (targetProgress < loading.progress / 2f) {
				targetProgress = loading.progress / 2f;
				elapsedTime = 0;
			}
			elapsedTime += Time.timeSinceLevelLoad - previousTime;
			previousTime = Time.timeSinceLevelLoad;
			progressBar.fillAmount = Mathf.Lerp (progressBar.fillAmount, targetProgress, elapsedTime);
		}
		loading.allowSceneActivation = true;

		yield return loading;
		// Snaps the bar to 0.45 once the scene is active.
		progressBar.fillAmount = 0.45f;
		elapsedTime = 0;
		previousTime = Time.timeSinceLevelLoad;
		while (true) {
			yield return null;
			// With nothing counted yet, the bar holds at 0.45.
			if (ResourceLoader.loadItemsTotal == 0) {
				targetProgress = 0.45f;
				elapsedTime = 0f;
			} else {
				// 3 of 6 items loaded gives 0.45 + 0.55 × 0.5 = 0.725.
				targetProgress = Mathf.Lerp (0.45f, 1f, (float)ResourceLoader.loadCounter / (float)ResourceLoader.loadItemsTotal);

			}
			if (Mathf.Abs (progressBar.fillAmount - targetProgress) < 0.05f) {
				elapsedTime = 0;
			}
			elapsedTime += Time.timeSinceLevelLoad - previousTime;
			previousTime = Time.timeSinceLevelLoad;
			progressBar.fillAmount = Mathf.Lerp (progressBar.fillAmount, targetProgress, elapsedTime);
			if (progressBar.fillAmount > 0.9f && ResourceLoader.Instance.FinishedLoading) {
				StopCoroutine ("FadeAndDestroy");
				StartCoroutine (FadeAndDestroy ());
				break;
			}
		}
	}

	public IEnumerator FadeAndDestroy(){

		CanvasGroup canvasGroup = GetComponentInParent<CanvasGroup> ();
		float startTime = Time.timeSinceLevelLoad;
        yield return new WaitForSeconds(0.1f);
		if (GraveyardManager.Instance != null) {
			GraveyardManager.Instance.StopCoroutine ("ResetGraveyard");
			GraveyardManager.Instance.StartCoroutine (GraveyardManager.Instance.ResetGraveyard (false));
        }
        // Alpha goes from 1 to 0 over one second, then is forced to 0 before the canvas object is
        // destroyed.
        while (Time.timeSinceLevelLoad - startTime < 1f) {
			canvasGroup.alpha = Mathf.Lerp (1f, 0f, (Time.timeSinceLevelLoad - startTime));
			yield return null;
		}
		canvasGroup.alpha = 0;
		yield return null;
		Destroy (canvasGroup.gameObject);
	}
}
