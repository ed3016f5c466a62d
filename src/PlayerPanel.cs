// A player's own menu beside their stat panel: the hero's name, class, stats and traits; the player closes it with
// Cancel or the player-menu button.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fills its texts once, in ShowWindow; stats and traits shown are not refreshed while the panel
/// stays open.
/// </summary>
public class PlayerPanel : BasePanel
{
	public bool showing;
	public Text nameText;
	public Text classText;
	public Text statsText;
	public Text traitsText;

	PlayerData pData;
	/// <summary>
	/// The frame ShowWindow ran on; UpdateInput ignores that frame, so the press that opened the
	/// panel cannot also close it.
	/// </summary>
	int openedFrame;

	/// <summary>
	/// An empty override, so BasePanel's Awake does not run for this panel.
	/// </summary>
	protected override void Awake()
	{
	}

	public override void ShowWindow(PlayerData data)
	{
		pData = data;
		showing = true;
		openedFrame = Time.frameCount;
		gameObject.SetActive(true);
		if (nameText != null)
			nameText.text = data.playerName;
		if (classText != null)
			classText.text = I2.Loc.ScriptLocalization.Get("PlayerInfo/Player_Class_" + (data.playerClassData != null ? data.playerClassData.name : data.playerClass.ToString()));
		BaseStatData s = data.stats;
		if (statsText != null)
			statsText.text = "STR " + s.TotalStrength + "\nAGI " + s.TotalAgility + "\nEND " + s.TotalEndurance + "\nINT " + s.TotalIntellect
				+ "\nSPI " + s.TotalSpirit + "\nFAI " + s.TotalFaith + "\nCHA " + s.TotalCharisma + "\nHP " + s.health + "/" + s.MaxHealth;
		if (traitsText != null)
		{
			List<string> names = new List<string>();
			foreach (Trait t in data.traits)
				names.Add(I2.Loc.ScriptLocalization.Get("Traits/Trait_Name_" + t.title));
			traitsText.text = string.Join("\n", names.ToArray());
		}
	}

	public override void CloseWindow()
	{
		showing = false;
		if (pData != null)
			UIManager.ClosePlayerPanel(pData);
		base.CloseWindow();
	}

	public override void UpdateInput(int playerNumber, Rewired.Player player)
	{
		// Only the owning player's input is handled.
		if (!showing || pData == null || playerNumber != pData.playerNumber || Time.frameCount == openedFrame)
			return;
		MenuInput input = GameManager.GetPlayerSlotMenuInput(playerNumber - 1);
		if (input.Cancel || (player != null && player.GetButtonDown("PlayerMenu")))
		{
			GameManager.mustFlushInput[playerNumber - 1] = true;
			CloseWindow();
		}
	}
}
