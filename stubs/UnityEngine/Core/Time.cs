// Stand-in for the Unity engine's Time (scripting API), written for this build: see README.
namespace UnityEngine
{
	public static class Time
	{
		static double t, levelStart;
		static float dt, udt;
		static float scale = 1f;
		/// <summary>
		/// This stub gives the frame time even inside FixedUpdate, unlike Unity, which returns
		/// Time.fixedTime there.
		/// </summary>
		public static float time => (float)t;
		public static float deltaTime => Engine.inFixed ? fixedDeltaTime : dt;
		public static float fixedDeltaTime { get; set; } = 1f / 60f;
		public static float unscaledDeltaTime => udt;
		public static int frameCount { get; private set; }
		public static float timeSinceLevelLoad => (float)(t - levelStart);
		public static float timeScale { get => scale; set => scale = value < 0f ? 0f : value; }
		internal static double timeAsDouble => t;

		internal static void BeginFrame(float frame)
		{
			frameCount++;
			udt = frame;
			dt = frame * scale;
			t += dt;
		}
		internal static void LevelLoaded() => levelStart = t;
		internal static void Reset() { t = levelStart = 0; dt = udt = 0f; scale = 1f; fixedDeltaTime = 1f / 60f; frameCount = 0; }
	}
}
