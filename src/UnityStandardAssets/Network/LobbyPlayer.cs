/*
 * A player in the online lobby: the name and class chosen there and the party slot the class
 * select assigns. It enters the lobby player list when its client joins and leaves it when destroyed.
 * Its Ready button tells the server that its player is ready to begin.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace UnityStandardAssets.Network
{
    public class LobbyPlayer : NetworkLobbyPlayer
    {
        public string playerName = "";
        public int playerClassIndex;
        public Button readyButton;

        public int CharacterSlot { get; set; }

        public override void OnClientEnterLobby()
        {
            CharacterSlot = slot;
            if (readyButton != null)
            {
                readyButton.onClick.AddListener(SendReadyToBeginMessage);
            }
            if (string.IsNullOrEmpty(playerName))
            {
                playerName = "Player " + (slot + 1);
            }
            if (LobbyPlayerList._instance != null)
            {
                LobbyPlayerList._instance.AddPlayer(this);
            }
        }

        private void OnDestroy()
        {
            if (LobbyPlayerList._instance != null)
            {
                LobbyPlayerList._instance.RemovePlayer(this);
            }
        }
    }
}
