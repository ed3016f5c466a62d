/*
 * ScriptableObject holding one version string; saved asset values override this initializer
 * default.
 */
using UnityEngine;

public class GameVersion : ScriptableObject
{
	public string versionNumber = "0.2.934";
}
