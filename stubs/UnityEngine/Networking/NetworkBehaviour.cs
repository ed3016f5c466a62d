// Stand-in for UNET's NetworkBehaviour, written for this build: see README. Commands and RPCs travel as bytes to the delegate registered for their id, on the object named by the netId in the message.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	[RequireComponent(typeof(NetworkIdentity))]
	public class NetworkBehaviour : MonoBehaviour
	{
		public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

		struct Invoker { public Type type; public CmdDelegate handler; }
		static readonly Dictionary<int, List<Invoker>> s_Commands = new Dictionary<int, List<Invoker>>();
		static readonly Dictionary<int, List<Invoker>> s_Rpcs = new Dictionary<int, List<Invoker>>();
		static readonly Dictionary<int, List<Invoker>> s_SyncLists = new Dictionary<int, List<Invoker>>();

		[NonSerialized] uint m_DirtyBits;
		[NonSerialized] NetworkIdentity m_Identity;

		NetworkIdentity Identity
		{
			get
			{
				if (m_Identity == null) m_Identity = GetComponent<NetworkIdentity>();
				// A missing NetworkIdentity is added here, whereas UNET's NetworkBehaviour only
				// logs an error and leaves the identity null.
				if (m_Identity == null) m_Identity = gameObject.AddComponent<NetworkIdentity>();
				return m_Identity;
			}
		}

		public bool isServer => Identity.isServer;
		public bool isClient => Identity.isClient;
		public bool isLocalPlayer => Identity.isLocalPlayer;
		public bool hasAuthority => Identity.hasAuthority;
		public NetworkInstanceId netId => Identity.netId;
		public NetworkConnection connectionToClient => Identity.connectionToClient;

		protected uint syncVarDirtyBits => m_DirtyBits;
		protected bool syncVarHookGuard { get; set; }
		internal uint DirtyBits => m_DirtyBits;

		public void SetDirtyBit(uint dirtyBit) { m_DirtyBits |= dirtyBit; }
		public void ClearAllDirtyBits() { m_DirtyBits = 0; }

		protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
		{
			if (EqualityComparer<T>.Default.Equals(value, fieldValue)) return;
			fieldValue = value;
			SetDirtyBit(dirtyBit);
		}

		public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
		public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
		public virtual void OnStartServer() { }
		public virtual void OnStartClient() { }

		protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => Register(s_Commands, invokeClass, cmdHash, func);
		protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => Register(s_Rpcs, invokeClass, cmdHash, func);
		protected static void RegisterSyncListDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => Register(s_SyncLists, invokeClass, cmdHash, func);

		static void Register(Dictionary<int, List<Invoker>> table, Type type, int hash, CmdDelegate func)
		{
			if (!table.TryGetValue(hash, out List<Invoker> list)) table[hash] = list = new List<Invoker>();
			if (!list.Exists(i => i.type == type)) list.Add(new Invoker { type = type, handler = func });
		}

		// The server sends the RPC to every client as bytes; the host's own client handles it on its next update.
		protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
		{
			if (!isServer) { Debug.LogWarning("ClientRpc " + rpcName + " called on un-spawned object: " + name); return; }
			// The channelId argument is ignored here, while UNET sends the RPC on the channel it
			// is given.
			byte[] bytes = Finish(writer);
			NetworkServer.SendToReady(bytes);
			NetworkClient local = NetworkClient.LocalClient;
			if (local != null) local.QueueLocal(bytes);
		}

		// A client sends the command to the server: the host's own client hands it over here, another game's goes as bytes.
		protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
		{
			// UNET warns and drops a command from an object that is neither the local player nor
			// has authority; this stub sends it regardless, and it ignores channelId.
			NetworkClient client = NetworkClient.Current;
			if (client == null) { Debug.LogError("Command " + cmdName + " sent with no client connected to a server."); return; }
			client.Send(writer);
		}

		internal static void DeliverCommand(byte[] bytes) => Deliver(s_Commands, bytes, "command");
		internal static void DeliverRpc(byte[] bytes) => Deliver(s_Rpcs, bytes, "ClientRpc");
		internal static void DeliverSyncList(byte[] bytes) => Deliver(s_SyncLists, bytes, "SyncList");

		internal static void SendSyncListInternal(NetworkWriter writer)
		{
			byte[] bytes = Finish(writer);
			NetworkServer.SendToReady(bytes);
			NetworkClient local = NetworkClient.LocalClient;
			if (local != null) local.CountIn(bytes.Length);
		}

		static byte[] Finish(NetworkWriter writer)
		{
			writer.FinishMessage();
			return writer.ToArray();
		}

		// Message layout: ushort size, short msgType, packed id, netId, arguments.
		static bool Deliver(Dictionary<int, List<Invoker>> table, byte[] bytes, string name)
		{
			NetworkReader reader = new NetworkReader(bytes);
			reader.ReadUInt16();
			reader.ReadInt16();
			int hash = (int)reader.ReadPackedUInt32();
			NetworkInstanceId id = reader.ReadNetworkId();
			GameObject target = ClientScene.FindLocalObject(id);
			if (target == null) { Debug.LogWarning("Did not find target for " + name + " with netId " + id); return false; }
			if (!table.TryGetValue(hash, out List<Invoker> invokers)) { Debug.LogError("Found no handler for " + name + " (" + hash + ")"); return false; }
			foreach (NetworkBehaviour behaviour in target.GetComponents<NetworkBehaviour>())
			{
				foreach (Invoker invoker in invokers)
				{
					if (invoker.type.IsInstanceOfType(behaviour))
					{
						invoker.handler(behaviour, reader);
						return true;
					}
				}
			}
			Debug.LogError("Found no behaviour on " + target.name + " for " + name);
			return false;
		}
	}
}
