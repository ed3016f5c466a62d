/*
 * Lists one button per available tribe plot, labelled with the chosen structure's action name, and
 * places the return button directly after them. Each player's choice is kept in
 * playerSelectedActions, four slots indexed by player number minus one, where -1 means no choice.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Rewired;

public class TribeActionsPanel : BasePanel
{
	public Text weekText;
	public AnimatedButton returnButton;

	protected override void Awake()
	{

	}

	/// <summary>
	/// All buttons start out highlighted, index 0
	/// </summary>
	/// <param name="td"></param>
    public void UpdateWindow(TribeData td, int week)
    {
		weekText.text = "Week " + week;

		for (int i = 0; i < playerButtonIndex.Length; i++)
		{
			playerButtonIndex[i] = 0;	//all buttons start at 0
		}

		List<TribePlot> plots = td.GetAvailablePlots();

		// Removing and reinserting at plots.Count keeps the return button right after the plot
		// buttons; Insert needs plots.Count to be at most the list size after removal.
		animatedButtons.Remove(returnButton);
		animatedButtons.Insert(plots.Count, returnButton);

        for (int i = 0; i < animatedButtons.Count; i++)
        {
			if (i < plots.Count)
			{
				int structureIndex = plots[i].chosenStructure;
				animatedButtons[i].gameObject.SetActive(true);
				animatedButtons[i].GetComponentInChildren<Text>().text = plots[i].structures[structureIndex].action.actionName;
				animatedButtons[i].selectedImage.enabled = false;

				if (i == plots.Count - 1)	//last button
				{
					Debug.Log("Disabling down target");
					animatedButtons[i].upTarget = i > 0 ? animatedButtons[i - 1] : null;
					animatedButtons[i].downTarget = null;
				}
				// The second-to-last plot button links down to the last one.
				if (i == plots.Count - 2)
				{
					animatedButtons[i].downTarget = animatedButtons[i+1];
				}
				if (i == 0)
				{
					animatedButtons[i].upTarget = null;
				}

				animatedButtons[i].allowMultipleSelection = plots[i].structures[structureIndex].action.allowMultipleSelection;

				animatedButtons[i].OnReset();
			}
			else
			{
				animatedButtons[i].gameObject.SetActive(animatedButtons[i] == returnButton);
			}
		}

		foreach (var player in PlayerManager.Players)
		{
			animatedButtons[0].OnHighlight(player.playerNumber, true);
		}

		// Four slots, one for each player number from 1 to 4, all starting at -1.
		playerSelectedActions = new List<int> { -1, -1, -1, -1 };

		InitializeCursors();
	}

	public override void UpdateInput(int playerNumber, Player player)
	{
		base.UpdateInput(playerNumber, player);
	}

	public int GetPlayerSelection(int playerNumber)
	{
		// Returns -1 for a player who hasn't chosen or has cleared their choice.
		return playerSelectedActions[playerNumber - 1];
	}

	public override void OnSelectionMade(int playerNumber, int buttonNumber)
	{
		playerSelectedActions[playerNumber - 1] = buttonNumber;

		foreach (var player in PlayerManager.Players)
		{
			if (playerSelectedActions[player.playerNumber - 1] < 0)
				return;
		}
	}

	public override void OnSelectionCleared(int playerNumber)
	{
		playerSelectedActions[playerNumber - 1] = -1;
	}

	public void OnActionButtonClick(int index)
	{
	}
}
