// Stand-in for Rewired's user data store (PlayerPrefs flavour): every player's map bindings saved to and loaded from PlayerPrefs, written for this build: see README.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Rewired
{
	public class UserDataStore
	{
		static string Key(Player p, ControllerMap m) => "Rewired/" + p.name + "/" + m.controllerType + "/" + m.categoryId + "/" + m.layoutId;

		public void Save()
		{
			foreach (Player p in ReInput.allPlayers)
				foreach (ControllerMap m in p.mapList)
					PlayerPrefs.SetString(Key(p, m), JsonSerializer.Serialize(m.list.Select(e =>
						new[] { ReInput.mapping.GetAction(e.actionId).name, e.key.ToString(), e.axisContribution.ToString() }).ToList()));
			PlayerPrefs.Save();
		}

		public void Load()
		{
			foreach (Player p in ReInput.allPlayers)
				foreach (ControllerMap m in p.mapList)
				{
					if (!PlayerPrefs.HasKey(Key(p, m))) continue;
					List<string[]> saved;
					try { saved = JsonSerializer.Deserialize<List<string[]>>(PlayerPrefs.GetString(Key(p, m))); }
					catch (JsonException) { continue; }
					m.list.Clear();
					foreach (string[] b in saved)
						if (b.Length == 3 && System.Enum.TryParse(b[1], out KeyCode key) && System.Enum.TryParse(b[2], out Pole pole))
							m.Add(ReInput.ActionId(b[0]), key, pole);
				}
		}
	}
}
