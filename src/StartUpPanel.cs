/*
 * Start-up message panel that hides once every current player has pressed Confirm. ShowWindow
 * starts a three-second coroutine, and while it runs both input and hiding are ignored.
 * UpdateInput records each confirm in playerButtonIndex and hides the message only when every
 * player's entry is at least 1.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StartUpPanel : BasePanel {
	bool blockInput;

	new void Awake() {
	}

	public override void ShowWindow() {
		Debug.Log("Setting active");
		gameObject.SetActive(true);
		// The coroutine is started by its method name.
		StartCoroutine("BlockInput");
	}

	IEnumerator BlockInput() {
		blockInput = true;
		yield return new WaitForSeconds(3);
		blockInput = false;
	}

	#region input
	public override void UpdateInput(int playerNumber, Player player) {
		if (blockInput)
			return;

		if (player.GetButtonDown("Confirm")) {
			// Indexed by the 1-based player number minus one. Entries are set here but never reset
			// in this class.
			playerButtonIndex[playerNumber-1] = 1;
		}

        foreach(PlayerData pData in PlayerManager.Players)
        {
            if (playerButtonIndex[pData.playerNumber - 1] < 1)
                return;            
        }
		HideWindow();
	}
	#endregion

	public void HideWindow() {
		if(blockInput)
			return;
		UIManager.HideStartUpMessage();
	}
}
