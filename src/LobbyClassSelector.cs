// A class selector of the online lobby: it shows the class and name that its LobbyPlayer has chosen. Its column joins once its
// lobby player has entered the lobby, takes keys only for the player of this machine, and its confirm keeps the chosen class and
// name on the lobby player, and on the server's (the lobby's Ready starts the game).
using System.Collections.Generic;
using UnityStandardAssets.Network;

public class LobbyClassSelector : ClassSelector
{
	public LobbyPlayer lobbyPlayer;

	public void RefreshUI()
	{
		if (lobbyPlayer == null || PlayerManager.Instance == null)
			return;
		List<PlayerClassData> classes = PlayerManager.Instance.playerClassDataList;
		if (lobbyPlayer.playerClassIndex >= 0 && lobbyPlayer.playerClassIndex < classes.Count)
		{
			classIndex = lobbyPlayer.playerClassIndex;
			ShowClass(classes[classIndex]);
		}
		if (!string.IsNullOrEmpty(lobbyPlayer.playerName))
			playerName.text = tempPlayerName = lobbyPlayer.playerName;
	}

	protected override void Update()
	{
		if (lobbyPlayer == null)
			return;
		if (!Joined && csp != null)
			OnPlayerJoin();
		if (lobbyPlayer.isLocalPlayer)
			base.Update();
	}

	public override void OnPlayerConfirm()
	{
		lobbyPlayer.playerClassIndex = classIndex;
		if (!string.IsNullOrEmpty(tempPlayerName))
			lobbyPlayer.playerName = tempPlayerName;
		lobbyPlayer.CallCmdSetChoice(classIndex, lobbyPlayer.playerName);
		confirmButton.GetComponent<UnityEngine.CanvasGroup>().alpha = 0;
		readyText.SetActive(true);
		confirmed = true;
	}
}
