// Stand-in for UNET's NetworkLobbyManager, written for this build: see README. Creates a lobby player for each connection; when every
// lobby player is ready it changes to the play scene and gives each connection its game player.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class NetworkLobbyManager : NetworkManager
	{
		public NetworkLobbyPlayer lobbyPlayerPrefab;
		public GameObject gamePlayerPrefab;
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

		internal void ServerReadyToBegin(NetworkConnection conn, byte slot, bool ready)
		{
			m_LobbyPlayers.RemoveAll(p => p == null);
			NetworkLobbyPlayer player = m_LobbyPlayers.Find(p => p.slot == slot && p.connectionToClient == conn);
			if (player == null) return;
			player.readyToBegin = ready;
			if (ready && m_LobbyPlayers.TrueForAll(p => p.readyToBegin)) OnLobbyServerPlayersReady();
		}

		// In the play scene each lobby player's connection gets its game player, after the hook has seen both.
		public override void OnServerSceneChanged(string sceneName)
		{
			if (sceneName != playScene) return;
			m_LobbyPlayers.RemoveAll(p => p == null);
			foreach (NetworkLobbyPlayer lobbyPlayer in m_LobbyPlayers)
			{
				if (gamePlayerPrefab == null) { Debug.LogError("NetworkLobbyManager has no gamePlayerPrefab."); return; }
				GameObject gamePlayer = Instantiate(gamePlayerPrefab);
				if (!OnLobbyServerSceneLoadedForPlayer(lobbyPlayer.gameObject, gamePlayer)) continue;
				NetworkServer.ReplacePlayerForConnection(lobbyPlayer.connectionToClient, gamePlayer, lobbyPlayer.GetComponent<NetworkIdentity>().playerControllerId);
			}
		}

		public virtual void OnLobbyServerPlayersReady() { ServerChangeScene(playScene); }

		public override void OnClientSceneChanged(NetworkConnection conn) { OnLobbyClientSceneChanged(conn); }

		public virtual void OnLobbyClientSceneChanged(NetworkConnection conn) { }

		public virtual bool OnLobbyServerSceneLoadedForPlayer(GameObject lobbyPlayer, GameObject gamePlayer) => true;
	}
}
