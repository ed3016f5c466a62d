using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;


namespace UnityStandardAssets.Network
{
	public class PlayerHook : LobbyHook
	{
		public override void OnLobbyServerSceneLoadedForPlayer(NetworkManager manager, GameObject lobbyPlayer, GameObject gamePlayer)
		{
			LobbyPlayer lobby = lobbyPlayer.GetComponent<LobbyPlayer>();
			PlayerSync player = gamePlayer.GetComponent<PlayerSync>();
			if(!LobbyManager.s_Singleton.isLoadingGame) 
			{
				Debug.Log("PlayerHook for player "+lobby.playerName);
				player.playerName = lobby.playerName;
				player.classIndex = lobby.playerClassIndex;
				player.playerSlot = lobby.CharacterSlot;
			}
			else
			{
				//load the player's data from the save
				LobbyPlayerFromSave save = lobbyPlayer.GetComponent<LobbyPlayerFromSave>();
				PlayerData pData = PlayerManager.Players[save.selectedIndex];
				
				Debug.Log ("PlayerHook for player "+pData.playerName);

				player.playerName = pData.playerName;
				player.classIndex = PlayerManager.Instance.playerClassDataList.FindIndex(x => x.playerClass == pData.playerClass);
				player.playerSlot = save.selectedIndex;
			}
			player.Init();
		}
	}
}
