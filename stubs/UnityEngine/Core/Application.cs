// Stand-in for the Unity engine's Application (scripting API), written for this build: see README.
// Host/test API: dataPath and persistentDataPath are settable (default: folders "Data" and "PersistentData" beside the
// program); quitRequested tells that Quit() was called; openedURLs records OpenURL calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		static string data, persistent;
		public static string dataPath { get => Dir(ref data, "Data"); set => data = value; }
		public static string persistentDataPath { get => Dir(ref persistent, "PersistentData"); set => persistent = value; }
		static string Dir(ref string field, string name)
		{
			if (field == null) field = Path.Combine(AppContext.BaseDirectory, name);
			Directory.CreateDirectory(field);
			return field;
		}

		public static bool isPlaying => true;
		public static string productName { get; set; } = "Game";
		public static string companyName { get; set; } = "DefaultCompany";
		public static string unityVersion => "5.6.0f3";
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		public static string loadedLevelName => SceneManagement.SceneManager.GetActiveScene().name;
		public static void LoadLevel(string name) => SceneManagement.SceneManager.LoadScene(name);
		public static AsyncOperation LoadLevelAdditiveAsync(string name) => SceneManagement.SceneManager.LoadSceneAsync(name, SceneManagement.LoadSceneMode.Additive);

		internal static bool quitting;
		public static bool quitRequested => quitting;
		public static readonly List<string> openedURLs = new List<string>();
		public static void Quit()
		{
			quitting = true;
			PlayerPrefs.Save();
		}
		public static void OpenURL(string url) => openedURLs.Add(url);

		// As the engine does, an exception thrown by one log handler is caught, and the other handlers and the log go on.
		internal static void Log(string condition, string stackTrace, LogType type)
		{
			if (logMessageReceived == null) return;
			foreach (LogCallback handler in logMessageReceived.GetInvocationList())
			{
				try { handler(condition, stackTrace, type); }
				catch (Exception) { }
			}
		}
		internal static void ResetState()
		{
			quitting = false;
			openedURLs.Clear();
			logMessageReceived = null;
			targetFrameRate = -1;
		}
	}
}
