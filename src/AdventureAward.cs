using UnityEngine;
using System;
using System.Reflection;

// An end-of-adventure award: goes to the player with the highest count of one tracked stat.
[Serializable]
public class AdventureAward
{
	public string title;
	public int priority;
	public string trackedStat;		// name of a TrackingInfo counter, e.g. "kills"

	public PlayerData WinningPlayer()
	{
		FieldInfo field = string.IsNullOrEmpty(trackedStat) ? null : typeof(TrackingInfo).GetField(trackedStat);
		if(field == null)
		{
			return null;
		}

		PlayerData winner = null;
		float best = 0;
		foreach(PlayerData pd in PlayerManager.Players)
		{
			if(pd == null || pd.trackingInfo == null)
			{
				continue;
			}
			float value = Convert.ToSingle(field.GetValue(pd.trackingInfo));
			if(value > best)
			{
				best = value;
				winner = pd;
			}
		}
		return winner;
	}
}
