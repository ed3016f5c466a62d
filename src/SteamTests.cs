/*
 * Tests Steam friend listing and lobby creation. Start runs as a coroutine: it logs friends who
 * are in a game, asks Steam for a friends-only lobby, and waits frame by frame until
 * OnLobbyCreated sets a success or failure flag. Start relies on the CallResult created in
 * OnEnable, which Unity runs before Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityStandardAssets.Network;

public class SteamTests : MonoBehaviour {

    private CallResult<LobbyCreated_t> m_LobbyCreation;

    bool lobbyCreated = false;
    bool lobbyFailed = false;
    CSteamID lobbyID;

	private void OnEnable() {
		if(SteamManager.Initialized) {
            m_LobbyCreation = CallResult<LobbyCreated_t>.Create(OnLobbyCreated);
		}
	}

    /// <summary>
    /// A non-OK result or an IO failure counts as failure; only success records the lobby ID.
    /// </summary>
    private void OnLobbyCreated(LobbyCreated_t pCallback, bool bIOFailure) {
        if(pCallback.m_eResult != EResult.k_EResultOK || bIOFailure) {
            Debug.Log("There was an error creating the lobby.");
            lobbyFailed = true;
        }
        else {
            Debug.Log("Lobby created successfully.");
            lobbyCreated = true;
            lobbyID = new CSteamID(pCallback.m_ulSteamIDLobby);
        }
    }

    IEnumerator Start () {
        int friendCount = SteamFriends.GetFriendCount((EFriendFlags)0xffff);
        for(int j = 0; j < friendCount; ++j) {
            CSteamID _friendID = SteamFriends.GetFriendByIndex(j, (EFriendFlags)0xffff);
            FriendGameInfo_t _gameInfo;
            if(SteamFriends.GetFriendGamePlayed(_friendID, out _gameInfo)) {
                Debug.LogError("user " + SteamFriends.GetFriendPersonaName(_friendID) + " is playing " + _gameInfo.m_gameID);
            }
        }
        

        lobbyCreated = false;
        lobbyFailed = false;
        SteamAPICall_t handle = SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, 4); // 4 is max lobby size
        m_LobbyCreation.Set(handle);
        // Polls once per frame; both flags were cleared just before, so only this request's result
        // ends the wait.
        while(!lobbyCreated && !lobbyFailed) {
            yield return null;
        }
        if(!lobbyCreated) {
            yield break;
        }
        // On success, stores a host address under the HostIP lobby key and then opens the Steam
        // invite overlay.
        SteamMatchmaking.SetLobbyData(lobbyID, "HostIP", "192.168.101.68");
        SteamFriends.ActivateGameOverlay("LobbyInvite");
    }

    void Update () {
    }
}
