// Stand-in for UNET's NetworkManager, written for this build: see README. Starts a host (the server, listening on this machine, with its
// own local client) or a client that joins a server on this machine; runs their messages each frame; the server changes scene for everyone.
using System.Collections;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
	public class NetworkManager : MonoBehaviour
	{
		public static NetworkManager singleton;
		public string offlineScene = "";
		public string networkAddress = "localhost";
		public int networkPort = 7777;
		public bool isNetworkActive;
		public NetworkClient client;
		public NetworkMatch matchMaker;
		public MatchInfo matchInfo;

		protected void Awake()
		{
			if (singleton != null && singleton != this) { Destroy(gameObject); return; }
			singleton = this;
			DontDestroyOnLoad(gameObject);
		}

		// The engine runs the network's messages once a frame, and sends the frame's messages at its end.
		void Update()
		{
			NetworkServer.Update();
			if (client != null) client.Update();
		}

		void LateUpdate()
		{
			foreach (NetworkConnection conn in NetworkServer.connections) conn.Flush();
			if (client != null && client.connection != null) client.connection.Flush();
		}

		public NetworkClient StartHost()
		{
			if (NetworkServer.active) { Debug.LogError("StartHost: a server is already running."); return null; }
			if (!NetworkServer.Listen(networkPort)) return null;
			isNetworkActive = true;
			client = NetworkClient.ConnectLocalServer();
			NetworkServer.SpawnObjects();
			OnStartHost();
			OnClientConnect(client.connection);
			return client;
		}

		public bool StartServer()
		{
			if (NetworkServer.active || !NetworkServer.Listen(networkPort)) return false;
			isNetworkActive = true;
			NetworkServer.SpawnObjects();
			return true;
		}

		public NetworkClient StartClient()
		{
			client = new NetworkClient();
			client.Connect(networkAddress, networkPort);
			isNetworkActive = true;
			if (!client.isConnected) OnClientDisconnect(client.connection);
			return client;
		}

		public void StopHost()
		{
			StopServer();
			StopClient();
		}

		public void StopServer()
		{
			if (!NetworkServer.active) return;
			NetworkServer.Shutdown();
			isNetworkActive = false;
			LoadOfflineScene();
		}

		public void StopClient()
		{
			if (client != null) client.Disconnect();
			client = null;
			isNetworkActive = false;
			LoadOfflineScene();
		}

		void LoadOfflineScene()
		{
			if (!string.IsNullOrEmpty(offlineScene) && SceneManager.GetActiveScene().name != offlineScene) SceneManager.LoadScene(offlineScene);
		}



		public void StartMatchMaker()
		{
			if (matchMaker == null) matchMaker = gameObject.AddComponent<NetworkMatch>();
		}

		public void StopMatchMaker()
		{
			if (matchMaker != null) Destroy(matchMaker);
			matchMaker = null;
			matchInfo = null;
		}

		public virtual void OnStartHost() { }
		public virtual void OnServerConnect(NetworkConnection conn) { }

		// The server loads the scene (the same scene again too); once it is loaded its networked objects are spawned and OnServerSceneChanged runs.
		public virtual void ServerChangeScene(string newSceneName)
		{
			SceneManager.LoadScene(newSceneName);
			NetworkServer.SendScene(newSceneName);
			StartCoroutine(WhenSceneLoaded(newSceneName));
		}

		IEnumerator WhenSceneLoaded(string sceneName)
		{
			do yield return null; while (SceneManager.GetActiveScene().name != sceneName);
			NetworkServer.SpawnObjects();
			OnServerSceneChanged(sceneName);
		}

		public virtual void OnServerSceneChanged(string sceneName) { }

		// The client is connected: it becomes ready and asks the server for its player.
		public virtual void OnClientConnect(NetworkConnection conn)
		{
			conn.isReady = true;
			if (NetworkServer.localClientActive) OnServerAddPlayer(NetworkServer.localConnection, 0);
		}

		public virtual void OnClientDisconnect(NetworkConnection conn) { StopClient(); }

		// A remote client has loaded the scene the server changed to (and told the server it is ready).
		public virtual void OnClientSceneChanged(NetworkConnection conn) { }

		public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
		{
			Debug.LogWarning("OnServerAddPlayer: this manager has no player to create for connection " + conn.connectionId);
		}


		public virtual void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo)
		{
			if (!success) return;
			this.matchInfo = matchInfo;
			StartHost();
		}
	}
}
