// Plays one of its clips at random when the arena walls rise or fall.
using System.Collections.Generic;
using UnityEngine;

public class ArenaWallSoundPlayer : MonoBehaviour
{
	public List<AudioClip> clips = new List<AudioClip>();

	public void PlayRandomAudio()
	{
		AudioSource source = GetComponent<AudioSource>();
		if (source == null || clips.Count == 0)
			return;
		source.PlayOneShot(clips[Random.Range(0, clips.Count)]);
	}
}
