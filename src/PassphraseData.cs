/*
 * Tells whether a typed passphrase matches any listed one, ignoring case and outer spaces; empty
 * input, a null list and empty entries never match.
 */
using UnityEngine;
using System.Collections.Generic;

// The passphrases that unlock one familiar.
public class PassphraseData : ScriptableObject
{
	public List<string> passphrases = new List<string>();

	public bool CheckPassphrase(string passphrase)
	{
		if(string.IsNullOrEmpty(passphrase) || passphrases == null)
		{
			return false;
		}
		string typed = passphrase.Trim();
		return passphrases.Exists(p => !string.IsNullOrEmpty(p) && string.Equals(p.Trim(), typed, System.StringComparison.OrdinalIgnoreCase));
	}
}
