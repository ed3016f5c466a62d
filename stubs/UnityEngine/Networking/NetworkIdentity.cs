// Stand-in for UNET's NetworkIdentity, written for this build: see README. Holds the net id and the server/client/owner state of a spawned
// object; on the server it sends dirty sync vars each frame, and tells the clients of its owner and its end.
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
		public bool isClient => m_IsClient;
		public bool isLocalPlayer => m_IsLocalPlayer;
		public bool hasAuthority => m_HasAuthority;
		public NetworkConnection connectionToClient => m_ConnectionToClient;
		internal NetworkConnection PlayerOf => m_PlayerOf;

		// A scene object's scene id, given when its scene is built (SceneManager): the scene's name and the object's place among its
		// networked objects, as the editor numbers them; the same in every game that builds the scene, whatever the object is named since.
		[NonSerialized] internal string sceneId;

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

		// On a remote client: the server's object, with its net id, state, and whether it is this client's player and in its authority.
		internal void OnClientSpawn(NetworkInstanceId id, bool authority, bool localPlayer, NetworkReader reader)
		{
			bool known = !m_NetId.IsEmpty();
			m_NetId = id;
			ClientScene.objects[id] = this;
			SetClientOwner(localPlayer, authority);
			foreach (NetworkBehaviour b in GetComponents<NetworkBehaviour>()) b.OnDeserialize(reader, true);
			if (!gameObject.activeSelf) gameObject.SetActive(true);
			if (known) return;
			m_IsClient = true;
			foreach (NetworkBehaviour b in GetComponents<NetworkBehaviour>()) b.OnStartClient();
		}

		internal void SetClientOwner(bool localPlayer, bool authority)
		{
			m_IsLocalPlayer = localPlayer;
			m_HasAuthority = authority;
		}

		internal void SetOwner(NetworkConnection conn, short controllerId)
		{
			m_ConnectionToClient = m_PlayerOf = conn;
			playerControllerId = controllerId;
			bool local = conn != null && conn == NetworkServer.localConnection;
			m_HasAuthority = conn == null || local;
			NetworkServer.SendOwner(this, conn);
			if (!local) return;
			m_IsLocalPlayer = true;
		}

		internal void ClearOwner()
		{
			NetworkConnection was = m_PlayerOf;
			m_IsLocalPlayer = false;
			m_PlayerOf = null;
			NetworkServer.SendOwner(this, was);
		}

		internal void SetAssetId(NetworkHash128 id) { m_AssetId = id; }

		public bool AssignClientAuthority(NetworkConnection conn)
		{
			if (!isServer || conn == null) { Debug.LogError("AssignClientAuthority can only be called on the server for spawned objects."); return false; }
			m_ConnectionToClient = conn;
			m_HasAuthority = conn == NetworkServer.localConnection;
			NetworkServer.SendOwner(this, conn);
			return true;
		}

		// After the frame's updates the server sends the changed sync vars of its objects to the clients: netId, then each behaviour's OnSerialize.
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
			if (isServer) NetworkServer.SendDestroy(m_NetId);
		}
	}
}
