// Plays sound effects for the object it sits on: by key from its AudioBanks (a key no bank has plays nothing), or a
// given clip, on the object's AudioSource.
using System.Collections.Generic;
using UnityEngine;

public class AudioBankManager : MonoBehaviour
{
	public List<AudioBank> audioBanks = new List<AudioBank>();
	public AudioSource source;
	public float volume = 1f;

	void Awake()
	{
		if (source == null)
			source = GetComponent<AudioSource>();
		if (source == null)
			source = gameObject.AddComponent<AudioSource>();
	}

	public void Play(string key)
	{
		foreach (AudioBank bank in audioBanks)
		{
			if (bank != null && bank.HasKey(key))
			{
				Play(bank.GetClip(key));
				return;
			}
		}
	}

	public void Play(AudioClip clip)
	{
		if (clip == null)
			return;
		if (source == null)
			Awake();
		source.PlayOneShot(clip, volume);
	}
}
