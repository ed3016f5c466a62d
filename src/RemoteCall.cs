/*
 * Routes keyed calls between game instances. Handlers are registered under a Key. Send either runs
 * the handler at once when GameSync.instance is null, or serializes the arguments and passes them
 * from the local player's RemoteCall to the server, which replays them to every client. Each
 * client then reads the arguments back by the handler's declared parameter types and invokes it.
 * Send finds the key by delegate equality, so it must be given the registered method, and
 * registration must come before the first Send or receipt for that key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public partial class RemoteCall : NetworkBehaviour {
	
	#region attributes
	
	/// <summary>
	/// Each value identifies one handler; the key, not the method, is what travels over the
	/// network.
	/// </summary>
	public enum Key {
		SkillSpawnEffectPrefabByName,
		SkillPlaySound,
		SongweaverSing,
		WitchBeamRefresh,
		DruidSpawnThorns,
		LinearSpawnerSpawn,
		SongweaverSongApplyBuffs,
		BaseStatsManagerReviveFromAI,
		LavaGiantReviveKnees,
		BaseStatsManagerSpawnDeathPwoof,
		BaseStatsManagerSyncVulnerable,
		SpiritGuardianBeginBombing,
		SpiritGuardianEndBombing,
		RitualistSetOrbCount,
		DialoguePanelSelectionMade,
		DialoguePanelSelectionCleared,
		DialoguePanelCursorChanged,		
	}
	
	/// <summary>
	/// Counts messages received per key, including ones whose handler threw or was not registered.
	/// </summary>
	private static Dictionary<Key, int> remoteCallCountDict = new Dictionary<Key, int>();
	
	#endregion
	
	#region handler registration
	
	/// <summary>
	/// Local handlers take the unserialized argument array; remote handlers read the same arguments
	/// from the message bytes in parameter order.
	/// </summary>
	private delegate void LocalHandlerDelegate(object[] args);
	private delegate void RemoteHandlerDelegate(BinaryReader reader);
	
	private static Dictionary<Key, LocalHandlerDelegate> localHandlers = new Dictionary<Key, LocalHandlerDelegate>();
	private static Dictionary<Key, RemoteHandlerDelegate> remoteHandlers = new Dictionary<Key, RemoteHandlerDelegate>();
	/// <summary>
	/// Maps a registered delegate back to its key; delegates compare equal when they share method
	/// and target, so a fresh conversion of the same static method finds the entry.
	/// </summary>
	private static Dictionary<object, Key> keysByUserHandler = new Dictionary<object, Key>();
	
	public static void RegisterHandler(Key key, Action handler) {
		// With no parameters both wrappers ignore their input, which is why the parameterless Send
		// can pass a null array and receivers a null reader.
		RegisterHandlerInternal(key, handler,
			args => handler(),
			reader => handler());
	}
	
	public static void RegisterHandler<T0>(Key key, Action<T0> handler) {
		RegisterHandlerInternal(key, handler,
			args => handler((T0)args[0]),
			reader => handler(Read<T0>(reader)));
	}
	
	public static void RegisterHandler<T0, T1>(Key key, Action<T0, T1> handler) {
		RegisterHandlerInternal(key, handler,
			args => handler((T0)args[0], (T1)args[1]),
			reader => handler(Read<T0>(reader), Read<T1>(reader)));
	}

	public static void RegisterHandler<T0, T1, T2>(Key key, Action<T0, T1, T2> handler) {
		RegisterHandlerInternal(key, handler,
			args => handler((T0)args[0], (T1)args[1], (T2)args[2]),
			reader => handler(Read<T0>(reader), Read<T1>(reader), Read<T2>(reader)));
	}

	public static void RegisterHandler<T0, T1, T2, T3>(Key key, Action<T0, T1, T2, T3> handler) {
		RegisterHandlerInternal(key, handler,
			args => handler((T0)args[0], (T1)args[1], (T2)args[2], (T3)args[3]),
			reader => handler(Read<T0>(reader), Read<T1>(reader), Read<T2>(reader), Read<T3>(reader)));
	}
	
	/// <summary>
	/// The first registration for a key wins; repeating it with an equal delegate does nothing, and
	/// a different delegate for an already registered key throws.
	/// </summary>
	private static void RegisterHandlerInternal(Key key, object userHandler, LocalHandlerDelegate localHandler, RemoteHandlerDelegate remoteHandler) {
		if (remoteHandlers.ContainsKey(key)) {
			if (!keysByUserHandler.ContainsKey(userHandler) || keysByUserHandler[userHandler] != key) {
				throw new Exception("Conflicting handler for " + key);
			}
		} else {
			localHandlers[key] = localHandler;
			remoteHandlers[key] = remoteHandler;
			keysByUserHandler[userHandler] = key;
		}
	}
	
	#endregion
	
	#region sending

	public static void Send(Action handler) {
		SendMessageInternal(handler, null);
	}

	public static void Send<T0>(Action<T0> handler, T0 arg0) {
		SendMessageInternal(handler, arg0);
	}

	public static void Send<T0, T1>(Action<T0, T1> handler, T0 arg0, T1 arg1) {
		SendMessageInternal(handler, arg0, arg1);
	}

	public static void Send<T0, T1, T2>(Action<T0, T1, T2> handler, T0 arg0, T1 arg1, T2 arg2) {
		SendMessageInternal(handler, arg0, arg1, arg2);
	}

	public static void Send<T0, T1, T2, T3>(Action<T0, T1, T2, T3> handler, T0 arg0, T1 arg1, T2 arg2, T3 arg3) {
		SendMessageInternal(handler, arg0, arg1, arg2, arg3);
	}
	
	private static void SendMessageInternal(object userHandler, params object[] args) {
		// Throws KeyNotFoundException if the handler was never registered.
		var key = keysByUserHandler[userHandler];
		
		// Without GameSync.instance the call runs immediately on this machine, is not counted, and
		// its exceptions are only logged.
		if (GameSync.instance == null) {
			try {
				localHandlers[key](args);
			} catch (Exception ex) {
				Debug.LogException(ex);
			}
		} else {
			var data = (args == null) ? null : WriteAll(args);
			// The sender's own handler does not run here; it runs when the server's RPC comes back
			// to this client.
			LocalInstance.CallCmdMessage(key, data);
		}
	}
	
	#endregion
	
	#region receiving

	[Command(channel = 1)]
	void CmdMessage(Key key, byte[] data) {
		// Runs on the server and rebroadcasts the key and bytes unchanged to every client, the
		// sender included.
		CallRpcMessage(key, data);
	}

	[ClientRpc(channel = 1)]
	void RpcMessage(Key key, byte[] data) {
		try {
			ReceiveMessageInternal(key, data);
		} catch (Exception ex) {
			Debug.LogException(ex);
		}
		
		if (!remoteCallCountDict.ContainsKey(key)) {
			remoteCallCountDict.Add(key, 0);
		}
		remoteCallCountDict[key]++;
	}

	public void printRemoteCallCount() {
		string stats = string.Empty;
		foreach (var entry in remoteCallCountDict.Keys) {
			stats += entry + ": " + remoteCallCountDict[entry] + "\n";
		}
		if (stats != string.Empty) {
			Debug.Log("Remote call count:" + "\n" + stats);
		}
	}
	
	private static void ReceiveMessageInternal(Key key, byte[] data) {
		if (remoteHandlers.ContainsKey(key)) {
			RemoteHandlerDelegate handler = remoteHandlers[key];
			// A null payload comes from the parameterless Send, whose wrapper never touches the
			// reader.
			if (data != null) {
				using (var stream = new MemoryStream(data)) {
					using (var reader = new BinaryReader(stream)) {
						handler(reader);
					}
				}
			} else {
				handler(null);
			}
		} else {
			Debug.LogError("RemoteCall.RpcMessage: unrecognized key " + key);
		}
	}
	
	#endregion
	
	#region serialization
	
	private delegate object ReaderDelegate(BinaryReader reader);
	private delegate void WriterDelegate(BinaryWriter writer, object obj);
	
	/// <summary>
	/// The payload carries no type tags, so readers and writers must agree per type: readers follow
	/// the handler's declared parameter types, writers the arguments' runtime types.
	/// </summary>
	private static readonly Dictionary<Type, ReaderDelegate> Readers = new Dictionary<Type, ReaderDelegate> {
		{ typeof(bool), reader => reader.ReadBoolean() },
		{ typeof(byte), reader => reader.ReadByte() },
		{ typeof(int), reader => reader.ReadInt32() },
		{ typeof(uint), reader => reader.ReadUInt32() },
		{ typeof(float), reader => reader.ReadSingle() },
		{ typeof(double), reader => reader.ReadDouble() },
		{ typeof(string), reader => reader.ReadString() },
		{ typeof(Vector2), reader => new Vector2(reader.ReadSingle(), reader.ReadSingle()) },
		{ typeof(GameObject), reader => FindNetworkIdentity(reader.ReadUInt32()) },
	};
	
	private static readonly Dictionary<Type, WriterDelegate> Writers = new Dictionary<Type, WriterDelegate> {
		{ typeof(bool), (writer, obj) => writer.Write((bool)obj) },
		{ typeof(byte), (writer, obj) => writer.Write((byte)obj) },
		{ typeof(int), (writer, obj) => writer.Write((int)obj) },
		{ typeof(uint), (writer, obj) => writer.Write((uint)obj) },
		{ typeof(float), (writer, obj) => writer.Write((float)obj) },
		{ typeof(double), (writer, obj) => writer.Write((double)obj) },
		{ typeof(string), (writer, obj) => writer.Write((string)obj) },
		{ typeof(Vector2), (writer, obj) => {
			// Written x then y; the reader's constructor arguments are evaluated left to right, so
			// they come back in the same order.
			writer.Write(((Vector2)obj).x);
			writer.Write(((Vector2)obj).y);
		}},
		{ typeof(GameObject), (writer, obj) => writer.Write(((GameObject)obj).GetComponent<NetworkIdentity>().netId.Value) },
	};
	
	private static byte[] WriteAll(params object[] args) {
		using (var stream = new MemoryStream()) {
			using (var writer = new BinaryWriter(stream)) {
				foreach (var arg in args) {
					Write(writer, arg);
				}
			}
			// ToArray is taken after the writer is disposed so its buffered bytes are flushed;
			// MemoryStream still allows ToArray once closed.
			return stream.ToArray();
		}
	}
	
	private static void Write(BinaryWriter writer, object arg) {
		// Looks up the exact runtime type, so subclasses or types outside the table throw, and a
		// null argument fails at GetType.
		var type = arg.GetType();
		if (Writers.ContainsKey(type)) {
			Writers[type](writer, arg);
		} else {
			throw new Exception("RemoteCall.Write: couldn't find writer for " + type);
		}
	}
	
	private static T Read<T>(BinaryReader reader) {
		var type = typeof(T);
		if (Readers.ContainsKey(type)) {
			return (T)Readers[type](reader);
		}
		throw new Exception("RemoteCall.Read: couldn't find reader for " + type);
	}
	
	/// <summary>
	/// Turns a netId written by the GameObject writer back into this client's local object.
	/// </summary>
	private static GameObject FindNetworkIdentity(uint id) {
		NetworkInstanceId instanceId = new NetworkInstanceId(id);
		return ClientScene.FindLocalObject(instanceId);
	}
	#endregion
	
	#region local instance
	
	/// <summary>
	/// Returns the first live local RemoteCall, pruning destroyed entries when the first one is
	/// gone; null when none exist.
	/// </summary>
	private static RemoteCall LocalInstance {
		get {
			if (localInstances.Count > 0 && localInstances[0] == null) {
				localInstances.RemoveAll(i => i == null);
			}
			return localInstances.Count > 0 ? localInstances[0] : null;
		}
	}
	
	private static List<RemoteCall> localInstances = new List<RemoteCall>();
	
	void Start() {
		// Only instances whose BaseMovementManager reports IsLocalBmm are recorded; Send routes
		// every command through the first of them.
		if (GetComponent<BaseMovementManager>().IsLocalBmm) {
			localInstances.RemoveAll(i => i == null);
			localInstances.Add(this);
		}
	}
	#endregion
	
	/// <summary>
	/// Logs the per-key counts every five seconds until the coroutine is stopped.
	/// </summary>
	System.Collections.IEnumerator PrintRemoteCalls() {
		while (true) {
			printRemoteCallCount();
			yield return new WaitForSeconds(5f);
			
		}
	}
}
