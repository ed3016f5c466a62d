// Stand-in for UNET's NetworkIdentity, written for this build: see README. Holds the net id and the server/client/owner state of a spawned object; sends dirty sync vars each frame.
using System;

namespace UnityEngine.Networking
{
	public sealed class NetworkIdentity : MonoBehaviour
	{
		[SerializeField] NetworkHash128 m_AssetId;
		[NonSerialized] NetworkInstanceId m_NetId;
		[NonSerialized] bool m_IsServer, m_IsClient, m_IsLocalPlayer, m_HasAuthority;
		[NonSerialized] NetworkConnection m_ConnectionToClient, m_PlayerOf;
		[NonSerialized] internal short playerControllerId = -1;
		// Placed in a scene (made while the scene is built): such objects wait, disabled, for the server to spawn them.
		[NonSerialized] internal readonly bool sceneObject = SceneManagement.SceneManager.creating != null;

		public NetworkInstanceId netId => m_NetId;
		public NetworkHash128 assetId => m_AssetId;
		public bool isServer => m_IsServer && NetworkServer.active;
		// In a peer's own process (NetworkClient.Act) the peer has every spawned object; its own player is its local player.
		static NetworkClient Peer => NetworkClient.acting;
		public bool isClient => Peer != null ? !m_NetId.IsEmpty() : m_IsClient;
		public bool isLocalPlayer => Peer != null ? m_PlayerOf != null && m_PlayerOf == Peer.connection : m_IsLocalPlayer;
		public bool hasAuthority => Peer != null ? m_ConnectionToClient != null && m_ConnectionToClient == Peer.connection : m_HasAuthority;
		public NetworkConnection connectionToClient => m_ConnectionToClient;

		internal void OnSpawn(NetworkInstanceId id, bool withLocalClient)
		{
			m_NetId = id;
			m_IsServer = true;
			m_HasAuthority = m_ConnectionToClient == null || m_ConnectionToClient == NetworkServer.localConnection;
			foreach (NetworkBehaviour b in GetComponents<NetworkBehaviour>()) b.OnStartServer();
			if (!withLocalClient) return;
			m_IsClient = true;
			foreach (NetworkBehaviour b in GetComponents<NetworkBehaviour>()) b.OnStartClient();
		}

		internal void SetOwner(NetworkConnection conn, short controllerId)
		{
			m_ConnectionToClient = m_PlayerOf = conn;
			playerControllerId = controllerId;
			bool local = conn != null && conn == NetworkServer.localConnection;
			m_HasAuthority = conn == null || local;
			if (!local) return;
			m_IsLocalPlayer = true;
		}

		internal void ClearOwner()
		{
			m_IsLocalPlayer = false;
			m_PlayerOf = null;
		}

		internal void SetAssetId(NetworkHash128 id) { m_AssetId = id; }

		public bool AssignClientAuthority(NetworkConnection conn)
		{
			if (!isServer || conn == null) { Debug.LogError("AssignClientAuthority can only be called on the server for spawned objects."); return false; }
			m_ConnectionToClient = conn;
			m_HasAuthority = conn == NetworkServer.localConnection;
			return true;
		}

		// After the frame's updates the server sends the changed sync vars of its objects to the peers: netId, then each behaviour's OnSerialize.
		void LateUpdate()
		{
			if (!isServer) return;
			NetworkBehaviour[] behaviours = GetComponents<NetworkBehaviour>();
			if (Array.TrueForAll(behaviours, b => b.DirtyBits == 0)) return;
			NetworkWriter writer = NetworkServer.NewMessage(MsgType.UpdateVars);
			writer.Write(m_NetId);
			bool wrote = false;
			foreach (NetworkBehaviour b in behaviours)
			{
				wrote |= b.OnSerialize(writer, false);
				b.ClearAllDirtyBits();
			}
			if (!wrote) return;
			writer.FinishMessage();
			NetworkServer.SendToReady(writer.ToArray());
		}

		void OnDestroy()
		{
			if (!m_NetId.IsEmpty() && ClientScene.objects.TryGetValue(m_NetId, out NetworkIdentity known) && ReferenceEquals(known, this))
				ClientScene.objects.Remove(m_NetId);
		}
	}
}
