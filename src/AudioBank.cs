// A sound table asset: clips filed under keys ("attack", "activate", "loop", ...); a key with several clips picks one at random.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AudioBank : ScriptableObject
{
	[Serializable]
	public class Entry
	{
		public string key = "";
		public List<AudioClip> clips = new List<AudioClip>();
	}

	public List<Entry> entries = new List<Entry>();

	// Sound variations use their own generator so that the seeded UnityEngine.Random sequence stays untouched.
	static readonly System.Random pick = new System.Random();

	public bool HasKey(string key)
	{
		return entries.Exists(e => e.key == key && e.clips.Exists(c => c != null));
	}

	// An empty key draws from every clip in the bank.
	public AudioClip GetClip(string key)
	{
		List<AudioClip> found = new List<AudioClip>();
		foreach (Entry e in entries)
		{
			if (string.IsNullOrEmpty(key) || e.key == key)
				found.AddRange(e.clips.FindAll(c => c != null));
		}
		return found.Count == 0 ? null : found[pick.Next(found.Count)];
	}
}
