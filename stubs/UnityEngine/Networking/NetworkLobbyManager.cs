// Stand-in for UNET's NetworkLobbyManager, written for this build: see README. Creates a lobby player for each connection.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class NetworkLobbyManager : NetworkManager
	{
		public NetworkLobbyPlayer lobbyPlayerPrefab;
		public string playScene = "";
		public int maxPlayers = 4;
		readonly List<NetworkLobbyPlayer> m_LobbyPlayers = new List<NetworkLobbyPlayer>();

		public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
		{
			m_LobbyPlayers.RemoveAll(p => p == null);
			if (m_LobbyPlayers.Count >= maxPlayers) { Debug.LogWarning("Lobby is full."); return; }
			if (lobbyPlayerPrefab == null) { Debug.LogError("NetworkLobbyManager has no lobbyPlayerPrefab."); return; }
			NetworkLobbyPlayer player = Instantiate(lobbyPlayerPrefab);
			DontDestroyOnLoad(player.gameObject);
			player.slot = (byte)m_LobbyPlayers.Count;
			m_LobbyPlayers.Add(player);
			NetworkServer.AddPlayerForConnection(conn, player.gameObject, playerControllerId);
		}

		public virtual bool OnLobbyServerSceneLoadedForPlayer(GameObject lobbyPlayer, GameObject gamePlayer) => true;
	}
}
