/*
 * The lobby's list of players. It answers which party slots belong to players on this machine, and
 * when the online game loads it hands the lobby players' classes and names to the PlayerManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace UnityStandardAssets.Network
{
    public class LobbyPlayerList : MonoBehaviour
    {
        public static LobbyPlayerList _instance;

        private List<LobbyPlayer> players = new List<LobbyPlayer>();

        private void OnEnable()
        {
            _instance = this;
        }

        // Offline (no lobby or no network client) every slot is played on this machine.
        public static bool HasLocalPlayerInSlot(int slot)
        {
            if (_instance == null || !NetworkClient.active)
            {
                return true;
            }
            return _instance.players.Exists(p => p != null && p.isLocalPlayer && p.CharacterSlot == slot);
        }

        public void AddPlayer(LobbyPlayer player)
        {
            if (!players.Contains(player))
            {
                players.Add(player);
            }
            // The lobby's class select column of the player's slot shows and takes that player's choice.
            ((LobbyClassSelector)GetComponentInChildren<ClassSelectPanel>(true).classSelectors[player.slot]).lobbyPlayer = player;
        }

        public void RemovePlayer(LobbyPlayer player)
        {
            players.Remove(player);
        }

        public void RemoveAllPlayers()
        {
            foreach (LobbyPlayer player in players.ToArray())
            {
                if (player != null)
                {
                    Destroy(player.gameObject);
                }
            }
            players.Clear();
        }

        // A saved game brings its own party; a new game takes the classes and names chosen in the lobby, in slot order.
        public void UpdatePlayerManagerList()
        {
            players.RemoveAll(p => p == null);
            if (LobbyManager.s_Singleton != null && LobbyManager.s_Singleton.isLoadingGame)
            {
                return;
            }
            players.Sort((a, b) => a.CharacterSlot - b.CharacterSlot);
            List<int> classIndices = new List<int>();
            foreach (LobbyPlayer player in players)
            {
                classIndices.Add(player.playerClassIndex);
            }
            PlayerManager.Instance.AssignPlayerClasses(classIndices);
            for (int i = 0; i < players.Count; i++)
            {
                PlayerManager.GetRawPlayerInSlot(i).playerName = players[i].playerName;
            }
        }
    }
}
