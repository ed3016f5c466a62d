// Lists a saved hero's improved skills and skill upgrades (by id) in the constellation detail view.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AbilityUpgradeDisplay : MonoBehaviour
{
	public List<Text> entries = new List<Text>();

	public void SetAbilities(PlayerSaveData psd)
	{
		List<string> names = new List<string>();
		if (psd != null)
		{
			names.AddRange(psd.improvedSkills);
			names.AddRange(psd.skillUpgrades);
		}
		for (int i = 0; i < entries.Count; i++)
		{
			if (entries[i] == null)
				continue;
			bool used = i < names.Count;
			entries[i].gameObject.SetActive(used);
			entries[i].text = used ? names[i] : "";
		}
	}
}
