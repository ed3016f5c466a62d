/*
 * Closes the epilogue panel when the player's slot, playerNumber minus one, presses confirm.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class EpiloguePanel : BasePanel
{
	public override void UpdateInput(int playerNumber, Player player)
	{
		MenuInput playerSlotMenuInput = GameManager.GetPlayerSlotMenuInput(playerNumber - 1);
		if (playerSlotMenuInput.Confirm)
		{
			base.gameObject.SetActive(false);
		}
	}
}
