/*
 * Runs a tribe turn across the map, resource and results subpanels, with input limited to menus
 * while it is open. Each player's choice goes into a four-slot list, and once every present player
 * has chosen, the list goes to TribeManager.ProcessTurn.
 */
using UnityEngine;
using System.Collections.Generic;



public class TribeManagementPanel : BasePanel
{
	public bool isShowingResults = false;

	public TribeMapPanel tribeMapPanel;
	public TribeResourcePanel tribeResourcePanel;
	public TribeResultsPanel tribeResultsPanel;

	/// <summary>
	/// Clears all four selections to -1, shows the map and resource panels with the given data and
	/// hides the results panel.
	/// </summary>
	public void ShowWindow(TribeData td, int week)
	{
        this.playerSelectedActions = new List<int> { -1, -1, -1, -1 };

		PlayerManager.SetGlobalInputAccess(InputAccess.OnlyMenu);

		tribeMapPanel.gameObject.SetActive(true);
		tribeResourcePanel.gameObject.SetActive(true);
		tribeResultsPanel.gameObject.SetActive(false);

		tribeMapPanel.Initialize(td);
		tribeResourcePanel.UpdateWindow(td);
	}

	/// <summary>
	/// Stores the choice, then proceeds only when every present player's slot is zero or higher;
	/// one -1 returns early.
	/// </summary>
	public override void OnSelectionMade(int playerNumber, int buttonNumber)
	{
		playerSelectedActions[playerNumber - 1] = buttonNumber;

		foreach (var player in PlayerManager.Players)
		{
			if (playerSelectedActions[player.playerNumber - 1] < 0)
				return;
		}

		isShowingResults = true;

		TribeManager.ProcessTurn(playerSelectedActions);
	}

	public void CloseWindow()
	{
		// Gives back full input access, which ShowWindow limited to menus.
		PlayerManager.SetGlobalInputAccess(InputAccess.AllowAll);
		gameObject.SetActive(false);
		isShowingResults = false;
		Debug.Log(gameObject.name + ": Closing window");
	}

	/// <summary>
	/// This method will show the results window
	/// </summary>
	public void ShowResults(List<TribeResultData> trds)
	{
		// Switches from the map and resource panels to the results panel.
		tribeResultsPanel.gameObject.SetActive(true);
		tribeResultsPanel.ShowWindow();

		tribeResourcePanel.gameObject.SetActive(false);
		tribeMapPanel.gameObject.SetActive(false);
	}


	private void OnGUI()
	{
		GUILayout.Label("Tribe management panel on");
	}
}
