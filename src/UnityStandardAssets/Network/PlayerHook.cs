/*
 * On the server, when the game scene loads for a lobby player, copies name, class index and slot
 * onto that player's PlayerSync, from the lobby choices or, when loading a save, from the saved
 * PlayerData, then has Init write the name into PlayerData.
 */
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
				player.NetworkplayerName = lobby.playerName;
				player.NetworkclassIndex = lobby.playerClassIndex;
				player.NetworkplayerSlot = lobby.CharacterSlot;
			}
			else
			{
				//load the player's data from the save
				LobbyPlayerFromSave save = lobbyPlayer.GetComponent<LobbyPlayerFromSave>();
				PlayerData pData = PlayerManager.Players[save.selectedIndex];
				
				Debug.Log ("PlayerHook for player "+pData.playerName);

				player.NetworkplayerName = pData.playerName;
				// FindIndex gives -1 when no class data matches the saved class.
				player.NetworkclassIndex = PlayerManager.Instance.playerClassDataList.FindIndex(x => x.playerClass == pData.playerClass);
				player.NetworkplayerSlot = save.selectedIndex;
			}
			player.Init();
		}
	}
}
