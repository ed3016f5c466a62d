// The pause menu: resume, open the options, or drop out of the party (the player who chose it). While it is open the game takes menu input only; closing gives back the
// input access there was before.
using UnityEngine;

public class PausePanel : BasePanel
{
	public OptionsPanel optionsPanel;
	public OptionsPanel graveyardOptionsPanel;
	public bool canShow = true;
	// Seconds after closing before the menu can open again.
	public float throttle = 0.3f;
	public float throttleTimer = -1000f;
	public InputAccess previousInputAccess = InputAccess.AllowAll;

	const int ResumeButton = 0;
	const int OptionsButton = 1;
	const int DropOutButton = 2;

	int openedFrame;

	public override void ShowWindow()
	{
		gameObject.SetActive(true);
		if (panelObject != null)
			panelObject.SetActive(true);
		openedFrame = Time.frameCount;
		PlayerManager.SetGlobalInputAccess(InputAccess.OnlyMenu);
		playerSelectedActions = new System.Collections.Generic.List<int> { -1, -1, -1, -1 };
		foreach (AnimatedButton ab in animatedButtons)
			ab.OnReset();
		for (int i = 0; i < playerButtonIndex.Length; i++)
			playerButtonIndex[i] = 0;
		if (animatedButtons.Count > 0)
			animatedButtons[0].OnHighlight(0, true);
		UIManager.PlayMenuOpenSound();
	}

	bool OptionsOpen
	{
		get
		{
			return (optionsPanel != null && optionsPanel.gameObject.activeSelf)
				|| (graveyardOptionsPanel != null && graveyardOptionsPanel.gameObject.activeSelf);
		}
	}

	public override void UpdateInput(int playerNumber, Rewired.Player player)
	{
		if (OptionsOpen || Time.frameCount == openedFrame || animatedButtons.Count == 0)
			return;
		if (GameManager.playerInput[playerNumber - 1].SystemMenuPressed)
		{
			CloseWindow();
			return;
		}
		base.UpdateInput(playerNumber, player);
	}

	public override void OnSelectionMade(int playerNumber, int buttonNumber)
	{
		base.OnSelectionMade(playerNumber, buttonNumber);
		animatedButtons[buttonNumber].OnReset();
		if (buttonNumber == ResumeButton)
			CloseWindow();
		else if (buttonNumber == OptionsButton)
			UIManager.ShowOptionsPanel();
		else if (buttonNumber == DropOutButton)
		{
			CloseWindow();
			PlayerManager.RequestDropOut(playerNumber - 1);
		}
	}

	// Goes through UIManager.ClosePausePanel, which clears the current panel and calls back here.
	public override void CloseWindow()
	{
		if (UIManager.Instance != null && UIManager.Instance.CurrentPanel == this)
		{
			UIManager.ClosePausePanel();
			return;
		}
		throttleTimer = Time.timeSinceLevelLoad;
		PlayerManager.SetGlobalInputAccess(previousInputAccess);
		UIManager.PlayMenuCloseSound();
		base.CloseWindow();
	}
}
