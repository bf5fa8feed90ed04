// Stand-in for the Unity engine's networking layer (UNET), not the engine itself: SyncList<T>, SyncListStruct<T>,
// SyncListInt. A change made here applies locally and raises Callback (no server runs here to send it on);
// HandleMsg applies a change received from the server: an op byte, a packed index, then the item.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public abstract class SyncList<T> : IList<T>
	{
		public delegate void SyncListChanged(Operation op, int itemIndex);

		public enum Operation
		{
			OP_ADD,
			OP_CLEAR,
			OP_INSERT,
			OP_REMOVE,
			OP_REMOVEAT,
			OP_SET,
			OP_DIRTY
		}

		readonly List<T> m_Objects = new List<T>();
		NetworkBehaviour m_Behaviour;
		int m_CmdHash;

		public SyncListChanged Callback { get; set; }

		public int Count { get { return m_Objects.Count; } }

		public bool IsReadOnly { get { return false; } }

		public abstract void SerializeItem(NetworkWriter writer, T item);

		public abstract T DeserializeItem(NetworkReader reader);

		public void InitializeBehaviour(NetworkBehaviour beh, int cmdHash)
		{
			m_Behaviour = beh;
			m_CmdHash = cmdHash;
		}

		void Changed(Operation op, int itemIndex)
		{
			if (Callback != null)
				Callback(op, itemIndex);
		}

		public void AddInternal(T item) { m_Objects.Add(item); }

		public T GetItem(int i) { return m_Objects[i]; }

		internal void ClearInternal() { m_Objects.Clear(); }

		public void Add(T item) { m_Objects.Add(item); Changed(Operation.OP_ADD, m_Objects.Count - 1); }

		public void Clear() { m_Objects.Clear(); Changed(Operation.OP_CLEAR, 0); }

		public bool Contains(T item) { return m_Objects.Contains(item); }

		public void CopyTo(T[] array, int index) { m_Objects.CopyTo(array, index); }

		public int IndexOf(T item) { return m_Objects.IndexOf(item); }

		public void Insert(int index, T item) { m_Objects.Insert(index, item); Changed(Operation.OP_INSERT, index); }

		public bool Remove(T item)
		{
			bool removed = m_Objects.Remove(item);
			if (removed)
				Changed(Operation.OP_REMOVE, 0);
			return removed;
		}

		public void RemoveAt(int index) { m_Objects.RemoveAt(index); Changed(Operation.OP_REMOVEAT, index); }

		public T this[int i]
		{
			get { return m_Objects[i]; }
			set
			{
				if (!EqualityComparer<T>.Default.Equals(m_Objects[i], value))
				{
					m_Objects[i] = value;
					Changed(Operation.OP_SET, i);
				}
			}
		}

		public IEnumerator<T> GetEnumerator() { return m_Objects.GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		public void HandleMsg(NetworkReader reader)
		{
			Operation op = (Operation)reader.ReadByte();
			int itemIndex = (int)reader.ReadPackedUInt32();
			T item = op == Operation.OP_CLEAR || op == Operation.OP_REMOVEAT || op == Operation.OP_DIRTY ? default(T) : DeserializeItem(reader);
			switch (op)
			{
				case Operation.OP_ADD: m_Objects.Add(item); itemIndex = m_Objects.Count - 1; break;
				case Operation.OP_CLEAR: m_Objects.Clear(); break;
				case Operation.OP_INSERT: m_Objects.Insert(itemIndex, item); break;
				case Operation.OP_REMOVE: m_Objects.Remove(item); break;
				case Operation.OP_REMOVEAT: m_Objects.RemoveAt(itemIndex); break;
				case Operation.OP_SET: m_Objects[itemIndex] = item; break;
				case Operation.OP_DIRTY: break;
			}
			Changed(op, itemIndex);
		}
	}

	public class SyncListStruct<T> : SyncList<T> where T : struct
	{
		public override void SerializeItem(NetworkWriter writer, T item) { }

		public override T DeserializeItem(NetworkReader reader) { return new T(); }
	}

	public class SyncListInt : SyncList<int>
	{
		public override void SerializeItem(NetworkWriter writer, int item) { writer.WritePackedUInt32((uint)item); }

		public override int DeserializeItem(NetworkReader reader) { return (int)reader.ReadPackedUInt32(); }

		// A ushort count, then the items.
		public static void ReadReference(NetworkReader reader, SyncListInt syncList)
		{
			ushort count = reader.ReadUInt16();
			syncList.ClearInternal();
			for (int i = 0; i < count; i++)
				syncList.AddInternal((int)reader.ReadPackedUInt32());
		}

		public static void WriteInstance(NetworkWriter writer, SyncListInt items)
		{
			writer.Write((ushort)items.Count);
			for (int i = 0; i < items.Count; i++)
				writer.WritePackedUInt32((uint)items[i]);
		}
	}
}
