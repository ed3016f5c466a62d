// Stand-in for UNET's NetworkIdentity, written for this build: see README. Holds the net id and the server/client/owner state of a spawned object; sends dirty sync vars each frame.
using System;

namespace UnityEngine.Networking
{
	public sealed class NetworkIdentity : MonoBehaviour
	{
		[SerializeField] NetworkHash128 m_AssetId;
		[NonSerialized] NetworkInstanceId m_NetId;
		[NonSerialized] bool m_IsServer, m_IsClient, m_IsLocalPlayer, m_HasAuthority;
		[NonSerialized] NetworkConnection m_ConnectionToClient;
		[NonSerialized] internal short playerControllerId = -1;

		public NetworkInstanceId netId => m_NetId;
		public NetworkHash128 assetId => m_AssetId;
		public bool isServer => m_IsServer && NetworkServer.active;
		public bool isClient => m_IsClient;
		public bool isLocalPlayer => m_IsLocalPlayer;
		public bool hasAuthority => m_HasAuthority;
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
			m_ConnectionToClient = conn;
			playerControllerId = controllerId;
			bool local = conn != null && conn == NetworkServer.localConnection;
			m_HasAuthority = conn == null || local;
			if (!local) return;
			m_IsLocalPlayer = true;
		}

		internal void ClearOwner()
		{
			m_IsLocalPlayer = false;
		}

		internal void SetAssetId(NetworkHash128 id) { m_AssetId = id; }

		public bool AssignClientAuthority(NetworkConnection conn)
		{
			if (!isServer || conn == null) { Debug.LogError("AssignClientAuthority can only be called on the server for spawned objects."); return false; }
			m_ConnectionToClient = conn;
			m_HasAuthority = conn == NetworkServer.localConnection;
			return true;
		}

		// The server writes the changed sync vars of its objects for the remote clients (none in this loopback host) after the frame's updates.
		void LateUpdate()
		{
			if (!isServer) return;
			foreach (NetworkBehaviour b in GetComponents<NetworkBehaviour>())
			{
				if (b.DirtyBits == 0) continue;
				NetworkWriter writer = new NetworkWriter();
				writer.WritePackedUInt32(m_NetId.Value);
				b.OnSerialize(writer, false);
				b.ClearAllDirtyBits();
			}
		}

		void OnDestroy()
		{
			if (!m_NetId.IsEmpty() && ClientScene.objects.TryGetValue(m_NetId, out NetworkIdentity known) && ReferenceEquals(known, this))
				ClientScene.objects.Remove(m_NetId);
		}
	}
}
