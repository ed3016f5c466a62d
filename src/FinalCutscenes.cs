/*
 * Bundles seven strings that Unity serializes, so they can be set in the Inspector.
 */
using UnityEngine;

[System.Serializable]
public class FinalCutscenes
{
	public string basicWin;
	public string basicFail;
	public string advancedWin;
	public string advancedFail;
	public string realFinal;
	public string realFinalBad;

	public string charmed;
}
