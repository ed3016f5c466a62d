// A class selector of the online lobby: it shows the class and name that its LobbyPlayer has chosen.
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
}
