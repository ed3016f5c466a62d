// Stand-in for the Unity engine's SceneManager and Scene (scripting API), written for this build: see README.
// Scenes are not written: a loaded scene holds no objects of its own. Host/test hook: SceneManager.sceneBuilders[name]
// (an Action) is called right after the switch to scene `name` so the host can create that scene's objects; a name with
// no builder is not in the build (its load logs an error and loads nothing). SceneManager.buildScenes lists scene names
// in build order (buildIndex; names are appended on first load).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal string sceneName;
		public string name => sceneName;
		public bool isLoaded => sceneName != null && SceneManager.loaded.Contains(sceneName);
		public override string ToString() => sceneName;
	}

	public static class SceneManager
	{
		public static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		public static readonly List<string> buildScenes = new List<string>();
		internal static readonly List<string> loaded = new List<string>();
		static string active = "";
		internal static string creating;
		static readonly List<KeyValuePair<string, LoadSceneMode>> pending = new List<KeyValuePair<string, LoadSceneMode>>();

		internal static int BuildIndex(string n)
		{
			int i = buildScenes.IndexOf(n);
			if (i < 0) { buildScenes.Add(n); i = buildScenes.Count - 1; }
			return i;
		}
		internal static string SceneForNewObject => creating ?? active;

		// A scene with no builder is not in the build: the engine loads nothing and says so.
		static bool InBuild(string n)
		{
			if (n != null && sceneBuilders.ContainsKey(n)) return true;
			Debug.LogError("Scene '" + n + "' couldn't be loaded because it has not been added to the build settings");
			return false;
		}

		public static Scene GetActiveScene() => new Scene { sceneName = active };
		public static Scene GetSceneByName(string name) => loaded.Contains(name) ? new Scene { sceneName = name } : default(Scene);
		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded) return false;
			active = scene.name;
			return true;
		}

		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			if (InBuild(sceneName)) pending.Add(new KeyValuePair<string, LoadSceneMode>(sceneName, mode));
		}

		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!InBuild(sceneName)) return null;
			var op = new SceneLoad { scene = sceneName, mode = mode };
			Engine.asyncOps.Add(op);
			return op;
		}

		public static bool UnloadScene(string sceneName)
		{
			if (!loaded.Contains(sceneName)) return false;
			loaded.Remove(sceneName);
			foreach (GameObject g in Engine.gameObjects.ToList())
				if (!g.destroyed && g.transform.parent == null && !g.dontDestroy && !g.isAsset && g.scene == sceneName) Object.DestroyImmediate(g);
			if (active == sceneName) active = loaded.FirstOrDefault() ?? "";
			return true;
		}

		internal static void RunPendingLoad()
		{
			while (pending.Count > 0)
			{
				var p = pending[0];
				pending.RemoveAt(0);
				Switch(p.Key, p.Value);
			}
		}

		internal static void Switch(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject g in Engine.gameObjects.ToList())
					if (!g.destroyed && g.transform.parent == null && !g.dontDestroy && !g.isAsset) Object.DestroyImmediate(g);
				loaded.Clear();
				active = name;
				Time.LevelLoaded();
			}
			if (!loaded.Contains(name)) loaded.Add(name);
			int index = BuildIndex(name);
			if (sceneBuilders.TryGetValue(name, out Action build))
			{
				creating = name;
				try { build(); } catch (Exception e) { Debug.LogException(e); }
				finally { creating = null; }
				int n = 0;
				foreach (GameObject g in Engine.gameObjects.ToList())
				{
					Networking.NetworkIdentity identity = g.isAsset ? null : g.GetComponent<Networking.NetworkIdentity>();
					if (identity != null && identity.sceneObject && identity.sceneId == null) identity.sceneId = name + "/" + ++n;
				}
			}
			if (mode == LoadSceneMode.Single)
				foreach (MonoBehaviour mb in Engine.behaviours.ToList())
					if (!mb.destroyed && mb.go.Live) Engine.CallNamed(mb, "OnLevelWasLoaded", index, out bool _);
		}

		internal static void ResetState()
		{
			sceneBuilders.Clear(); buildScenes.Clear(); loaded.Clear(); pending.Clear();
			active = ""; creating = null;
		}

		sealed class SceneLoad : AsyncOperation
		{
			public string scene;
			public LoadSceneMode mode;
			int frames;
			internal override void Tick()
			{
				frames++;
				prog = Mathf.Min(0.9f, frames * 0.3f);
				if (prog >= 0.9f && allowSceneActivation && frames > 3)
				{
					Switch(scene, mode);
					Finish();
				}
			}
		}
	}
}
