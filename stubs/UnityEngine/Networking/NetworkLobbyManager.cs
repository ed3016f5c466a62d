// Stand-in for UNET's NetworkLobbyManager, written for this build: see README. Creates a lobby player for each connection; when all are ready, loads the play scene and swaps each for a game player.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class NetworkLobbyManager : NetworkManager
	{
		public NetworkLobbyPlayer lobbyPlayerPrefab;
		public GameObject gamePlayerPrefab;
		public string playScene = "";
		public int maxPlayers = 4;
		public int minPlayers = 1;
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

		public void CheckReadyToBegin()
		{
			m_LobbyPlayers.RemoveAll(p => p == null);
			if (m_LobbyPlayers.Count < minPlayers || !m_LobbyPlayers.TrueForAll(p => p.readyToBegin)) return;
			foreach (NetworkLobbyPlayer p in m_LobbyPlayers) p.readyToBegin = false;
			ServerChangeScene(playScene);
		}

		public override void OnServerSceneChanged(string sceneName)
		{
			base.OnServerSceneChanged(sceneName);
			if (sceneName != playScene) return;
			foreach (NetworkLobbyPlayer lobbyPlayer in m_LobbyPlayers.ToArray())
			{
				if (lobbyPlayer == null || gamePlayerPrefab == null) continue;
				NetworkIdentity identity = lobbyPlayer.GetComponent<NetworkIdentity>();
				GameObject gamePlayer = Instantiate(gamePlayerPrefab);
				if (OnLobbyServerSceneLoadedForPlayer(lobbyPlayer.gameObject, gamePlayer))
					NetworkServer.ReplacePlayerForConnection(identity.connectionToClient, gamePlayer, identity.playerControllerId);
			}
		}

		public virtual bool OnLobbyServerSceneLoadedForPlayer(GameObject lobbyPlayer, GameObject gamePlayer) => true;
	}
}
