// Stand-in for the Unity engine's Screen, Resolution and QualitySettings (scripting API), written for this build: see README.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width, height, refreshRate;
		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen { get; set; } = true;
		/// <summary>
		/// Fixed at 1920 x 1080 @ 60Hz in this stub, unlike Unity, which reports the display's
		/// actual mode.
		/// </summary>
		public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
		internal static void ResetState() { width = 1920; height = 1080; fullScreen = true; QualitySettings.vSyncCount = 1; }
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}
}
