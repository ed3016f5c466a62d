// Announces a constellation unlocked at the end of a run: its name, picture and traits; any player's confirm closes it
// and lets the event queue go on.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConstellationUnlockPanel : BasePanel
{
	public Text titleText;
	public Image constellationImage;
	public List<Text> traitTexts = new List<Text>();

	/// <summary>
	/// Input on the opening frame is skipped so the press that opened the panel cannot also close
	/// it.
	/// </summary>
	int openedFrame;

	public void ShowWindow(ConstellationData cd)
	{
		gameObject.SetActive(true);
		openedFrame = Time.frameCount;
		if (titleText != null)
			titleText.text = I2.Loc.ScriptLocalization.Get("Constellation/" + cd.flag + "_name");
		if (constellationImage != null)
			constellationImage.sprite = cd.constellationSprite;
		// A slot shows a trait name only when the constellation has a trait at that index; surplus
		// slots are hidden and traits beyond the slots go unshown.
		for (int i = 0; i < traitTexts.Count; i++)
		{
			if (traitTexts[i] == null)
				continue;
			bool used = i < cd.traits.Length && cd.traits[i] != null;
			traitTexts[i].gameObject.SetActive(used);
			if (used)
				traitTexts[i].text = I2.Loc.ScriptLocalization.Get("Traits/Trait_Name_" + cd.traits[i].title);
		}
		UIManager.PlayMenuOpenSound();
	}

	public override void UpdateInput(int playerNumber, Rewired.Player player)
	{
		if (Time.frameCount == openedFrame)
			return;
		MenuInput input = GameManager.GetPlayerSlotMenuInput(playerNumber - 1);
		// Either Confirm or Cancel closes the panel, and the player's slot is marked in
		// mustFlushInput before closing.
		if (input.Confirm || input.Cancel)
		{
			GameManager.mustFlushInput[playerNumber - 1] = true;
			UIManager.PlayConfirmSound();
			CloseWindow();
		}
	}

	/// <summary>
	/// Clears UIManager's current panel only if it still points here, then reports the
	/// ConstellationUnlock event finished on every call.
	/// </summary>
	public override void CloseWindow()
	{
		if (UIManager.Instance != null && UIManager.Instance.CurrentPanel == this)
			UIManager.Instance.CurrentPanel = null;
		base.CloseWindow();
		EventManager.OnNormalEventFinished(EventDataType.ConstellationUnlock);
	}
}
