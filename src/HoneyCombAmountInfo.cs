/*
 * Per-terrain hex counts, serialized so they can be set in the Inspector.
 */
using System;
using UnityEngine;

[Serializable]
public class HoneyCombAmountInfo
{
	[SerializeField]
	public int numberOfDesert = 8;

	[SerializeField]
	public int numberOfForest = 10;

	[SerializeField]
	public int numberOfMountain;

	[SerializeField]
	public int numberOfSwamp;

	[SerializeField]
	public int numberOfSnow;

	/// <summary>
	/// Sets every count to zero after the field initializers run, so a constructed instance does
	/// not keep the 8 and 10 defaults.
	/// </summary>
	public HoneyCombAmountInfo()
	{
		numberOfDesert = 0;
		numberOfForest = 0;
		numberOfMountain = 0;
		numberOfSwamp = 0;
		numberOfSnow = 0;
	}
}
