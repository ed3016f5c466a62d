// Stand-in for UNET's SyncList<T> and SyncListStruct<T>, written for this build: see README. A change on the server is written as a message and sent to the peers; the host's client shares the list, so only its Callback runs.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public abstract class SyncList<T> : IList<T>
	{
		public enum Operation { OP_ADD, OP_CLEAR, OP_INSERT, OP_REMOVE, OP_REMOVEAT, OP_SET, OP_DIRTY }
		public delegate void SyncListChanged(Operation op, int itemIndex);

		readonly List<T> m_Objects = new List<T>();
		NetworkBehaviour m_Behaviour;
		int m_CmdHash;

		public SyncListChanged Callback { get; set; }
		public int Count => m_Objects.Count;
		public bool IsReadOnly => false;

		public abstract void SerializeItem(NetworkWriter writer, T item);
		public abstract T DeserializeItem(NetworkReader reader);

		public void InitializeBehaviour(NetworkBehaviour beh, int cmdHash)
		{
			m_Behaviour = beh;
			m_CmdHash = cmdHash;
		}

		public T GetItem(int i) => m_Objects[i];
		public void AddInternal(T item) => m_Objects.Add(item);

		public T this[int i]
		{
			get => m_Objects[i];
			set
			{
				bool changed = !EqualityComparer<T>.Default.Equals(m_Objects[i], value);
				m_Objects[i] = value;
				if (changed) SendMsg(Operation.OP_SET, i, value);
			}
		}

		public void Add(T item) { m_Objects.Add(item); SendMsg(Operation.OP_ADD, m_Objects.Count - 1, item); }
		public void Clear() { m_Objects.Clear(); SendMsg(Operation.OP_CLEAR, 0, default(T)); }
		public void Insert(int index, T item) { m_Objects.Insert(index, item); SendMsg(Operation.OP_INSERT, index, item); }
		public void RemoveAt(int index) { m_Objects.RemoveAt(index); SendMsg(Operation.OP_REMOVEAT, index, default(T)); }

		public bool Remove(T item)
		{
			int index = m_Objects.IndexOf(item);
			if (index < 0) return false;
			m_Objects.RemoveAt(index);
			SendMsg(Operation.OP_REMOVE, index, item);
			return true;
		}

		public bool Contains(T item) => m_Objects.Contains(item);
		public int IndexOf(T item) => m_Objects.IndexOf(item);
		public void CopyTo(T[] array, int index) => m_Objects.CopyTo(array, index);
		public IEnumerator<T> GetEnumerator() => m_Objects.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => m_Objects.GetEnumerator();

		// Message: ushort size, short MsgType.SyncList, packed list id, netId, byte op, packed index, item.
		void SendMsg(Operation op, int index, T item)
		{
			if (m_Behaviour == null || !m_Behaviour.isServer) return;
			NetworkWriter writer = new NetworkWriter();
			writer.Write((short)0);
			writer.Write(MsgType.SyncList);
			writer.WritePackedUInt32((uint)m_CmdHash);
			writer.Write(m_Behaviour.netId);
			writer.Write((byte)op);
			writer.WritePackedUInt32((uint)index);
			if (op == Operation.OP_ADD || op == Operation.OP_INSERT || op == Operation.OP_REMOVE || op == Operation.OP_SET) SerializeItem(writer, item);
			NetworkBehaviour.SendSyncListInternal(writer);
			if (m_Behaviour.isClient && Callback != null) Callback(op, index);
		}

		// A client applies a change the server sent (the reader stands after the message header).
		public void HandleMsg(NetworkReader reader)
		{
			Operation op = (Operation)reader.ReadByte();
			int index = (int)reader.ReadPackedUInt32();
			// OP_DIRTY falls through this switch and only runs Callback; nothing shown sends it,
			// since this stub has no Dirty method, while UNET's SyncList has one that resends an
			// item.
			switch (op)
			{
				case Operation.OP_ADD: m_Objects.Add(DeserializeItem(reader)); break;
				case Operation.OP_CLEAR: m_Objects.Clear(); break;
				case Operation.OP_INSERT: m_Objects.Insert(index, DeserializeItem(reader)); break;
				case Operation.OP_REMOVE: m_Objects.Remove(DeserializeItem(reader)); break;
				case Operation.OP_REMOVEAT: m_Objects.RemoveAt(index); break;
				case Operation.OP_SET: m_Objects[index] = DeserializeItem(reader); break;
			}
			if (Callback != null) Callback(op, index);
		}
	}

	/// <summary>
	/// Empty in this stub, so each subclass must write SerializeItem and DeserializeItem itself; in
	/// UNET the weaver generates them from the struct's fields.
	/// </summary>
	public abstract class SyncListStruct<T> : SyncList<T> where T : struct
	{
	}
}
