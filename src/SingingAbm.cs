/*
 * Serializable pairing of an AudioBankManager with a string key that defaults to "forest".
 */
using System;
using UnityEngine;

[Serializable]
public class SingingAbm
{
	public AudioBankManager abm;
	public string key = "forest";

    public SingingAbm()
    {
    }
}
