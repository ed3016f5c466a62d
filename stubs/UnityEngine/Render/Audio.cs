// Stand-in for the Unity engine's AudioSource, AudioClip and UnityEngine.Audio.AudioMixer (scripting API), written for this build: see README.
using System.Collections.Generic;

namespace UnityEngine
{
	// Holds what it is given and plays no sound; isPlaying is true from Play until Stop.
	public class AudioSource : Behaviour
	{
		bool playing;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public float time { get; set; }
		public bool isPlaying => playing;

		public void Play() { playing = true; time = 0f; }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Stop() { playing = false; time = 0f; }
	}

	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> values = new Dictionary<string, float>();
		public bool SetFloat(string name, float value) { values[name] = value; return true; }
		public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
	}

}
