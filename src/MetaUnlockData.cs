using UnityEngine;
using System.Collections.Generic;

// The constellations a run can unlock at its end.
public class MetaUnlockData : ScriptableObject
{
	public List<ConstellationData> staticConstellations = new List<ConstellationData>();
	public List<ConstellationData> constellations = new List<ConstellationData>();

	// active constellations that share a trait with the player
	public List<ConstellationData> GetValidConstellationData(PlayerData pData)
	{
		List<ConstellationData> valid = new List<ConstellationData>();
		if(pData == null || pData.traits == null)
		{
			return valid;
		}

		foreach(ConstellationData cd in constellations)
		{
			if(cd == null || !cd.isActive || cd.traits == null)
			{
				continue;
			}
			foreach(TraitData td in cd.traits)
			{
				if(td != null && pData.traits.Exists(t => t != null && t.id == td.id))
				{
					valid.Add(cd);
					break;
				}
			}
		}
		return valid;
	}

	// active constellations not yet unlocked in the meta save
	public List<ConstellationData> GetLockedConstellationData()
	{
		MetaSaveData msd = SaveManager.Instance != null ? SaveManager.Instance.msd : null;
		return constellations.FindAll(cd => cd != null && cd.isActive
			&& (msd == null || !msd.metaEventFlags.ContainsKey(cd.flag.ToString()) || msd.metaEventFlags[cd.flag.ToString()] <= 0));
	}

	public List<ConstellationData> GetFallbackConstellationData()
	{
		return constellations.FindAll(cd => cd != null && cd.isActive);
	}
}
