/*
 * Starts an asynchronous load of the named scene, LoadingScreen by default, when LoadScene is
 * called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
	public string sceneName = "LoadingScreen";

	public void LoadScene()
	{
		SceneManager.LoadSceneAsync(sceneName);
	}

	private void Start()
	{
	}

	private void Update()
	{
	}
}
