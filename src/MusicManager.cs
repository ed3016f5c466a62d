// Plays the game's music on three channels (background sound, exploration music, combat music), each an AudioSource
// whose volume fades over time; tracks are chosen by name from the clips it holds.
using System;
using System.Collections.Generic;
using UnityEngine;

public class MusicManager : MonoBehaviour
{
	[Serializable]
	public class Channel
	{
		public AudioSource source;
		float targetVolume = 1f;
		float fadeRate;
		bool stopWhenSilent;
		// Scales the channel while an interior muffles the music (see ApplyInteriorEffect).
		internal float interiorScale = 1f;
		float level = 1f;

		public void FadeToVolume(float volume, float seconds, bool stopAtEnd)
		{
			targetVolume = Mathf.Clamp01(volume);
			stopWhenSilent = stopAtEnd;
			fadeRate = seconds > 0f ? Mathf.Abs(targetVolume - level) / seconds : float.MaxValue;
		}

		internal void Play(AudioClip clip, float startVolume)
		{
			if (source == null)
				return;
			if (source.clip != clip || !source.isPlaying)
			{
				source.clip = clip;
				source.loop = true;
				level = startVolume;
				if (clip != null)
					source.Play();
			}
			FadeToVolume(1f, 1f, false);
			Apply();
		}

		internal void Stop()
		{
			if (source != null)
				source.Stop();
			level = 0f;
			targetVolume = 0f;
		}

		internal void Tick(float dt)
		{
			if (source == null)
				return;
			float step = fadeRate * dt;
			level = Mathf.Abs(targetVolume - level) <= step ? targetVolume : level + Mathf.Sign(targetVolume - level) * step;
			if (stopWhenSilent && level <= 0f && source.isPlaying)
				source.Stop();
			Apply();
		}

		void Apply()
		{
			if (source != null)
				source.volume = level * interiorScale;
		}
	}

	public static MusicManager Instance;

	public Channel BGSounds = new Channel();
	public Channel ExplorationMusic = new Channel();
	public Channel CombatMusic = new Channel();
	// Every track and background sound, found by clip name.
	public List<AudioClip> tracks = new List<AudioClip>();
	// How loud the music stays inside an interior.
	public float interiorVolume = 0.35f;
	public string BGSoundType = "";

	string explorationTrack = "";
	float interiorFrom = 1f, interiorTo = 1f, interiorTime, interiorDuration;

	void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(this);
			return;
		}
		Instance = this;
		foreach (Channel c in Channels())
		{
			if (c.source == null)
				c.source = gameObject.AddComponent<AudioSource>();
		}
	}

	Channel[] Channels()
	{
		return new[] { BGSounds, ExplorationMusic, CombatMusic };
	}

	void Update()
	{
		float dt = Time.unscaledDeltaTime;
		float scale = interiorTo;
		if (interiorTime < interiorDuration)
		{
			interiorTime += dt;
			scale = Mathf.Lerp(interiorFrom, interiorTo, interiorTime / interiorDuration);
		}
		foreach (Channel c in Channels())
		{
			c.interiorScale = scale;
			c.Tick(dt);
		}
	}

	AudioClip FindTrack(string trackName)
	{
		AudioClip clip = tracks.Find(t => t != null && t.name == trackName);
		if (clip == null && !string.IsNullOrEmpty(trackName))
			Debug.LogWarning("MusicManager: no track named '" + trackName + "'");
		return clip;
	}

	public static void StopAllMusic()
	{
		if (Instance == null)
			return;
		foreach (Channel c in Instance.Channels())
			c.Stop();
	}

	// Starts a background sound from silence; callers set its final volume with BGSounds.FadeToVolume.
	public static void PlayBGSound(string soundName)
	{
		if (Instance == null)
			return;
		Instance.BGSoundType = soundName;
		Instance.BGSounds.Play(Instance.FindTrack(soundName), 0f);
	}

	public static void PlayCombat(string trackName)
	{
		if (Instance == null)
			return;
		Instance.ExplorationMusic.FadeToVolume(0f, 1f, true);
		Instance.CombatMusic.Play(Instance.FindTrack(trackName), 0f);
	}

	// An empty name returns to the exploration track chosen for the current map.
	public static void PlayExploration(string trackName)
	{
		if (Instance == null)
			return;
		if (!string.IsNullOrEmpty(trackName))
			Instance.explorationTrack = trackName;
		Instance.CombatMusic.FadeToVolume(0f, 1f, true);
		Instance.ExplorationMusic.Play(Instance.FindTrack(Instance.explorationTrack), 0f);
	}

	public static void ApplyInteriorEffect(bool inside, float seconds)
	{
		if (Instance == null)
			return;
		Instance.interiorFrom = Instance.BGSounds.interiorScale;
		Instance.interiorTo = inside ? Instance.interiorVolume : 1f;
		Instance.interiorTime = 0f;
		Instance.interiorDuration = Mathf.Max(seconds, 0.0001f);
	}

	// A map's music follows its chunk theme: the theme names both its background sound and its exploration track.
	public static void InitMusic(MapInfo mapInfo)
	{
		if (Instance == null || mapInfo == null)
			return;
		StopAllMusic();
		PlayBGSound(mapInfo.chunkThemeTag);
		Instance.BGSounds.FadeToVolume(1f, 2f, false);
		PlayExploration(mapInfo.chunkThemeTag + "Exploration");
	}
}
