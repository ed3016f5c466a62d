// Stand-in for the Unity engine's ParticleSystem (scripting API), written for this build: see README.
namespace UnityEngine
{
	// Holds its play state and emission values; no particles are simulated (a system plays on awake, as by default).
	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; } = true;
		public bool isPaused { get; private set; }
		public float emissionRate { get; set; } = 10f;
		public bool enableEmission { get; set; } = true;

		public void Play() { isPlaying = true; isPaused = false; }
		public void Pause() { if (isPlaying) { isPlaying = false; isPaused = true; } }
		public void Clear() { }
	}
}
