// Stand-in for the Unity engine's networking layer (UNET), not the engine itself: SyncList<T>, SyncListStruct<T>,
// SyncListInt. A change made here applies locally (no server runs here to send it on); HandleMsg applies a
// change received from the server: an op byte, a packed index, then the item.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public abstract class SyncList<T>
	{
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

		public int Count { get { return m_Objects.Count; } }

		public abstract void SerializeItem(NetworkWriter writer, T item);

		public abstract T DeserializeItem(NetworkReader reader);

		// Messages for the list reach it through its behaviour's registered delegate, so nothing is kept here.
		public void InitializeBehaviour(NetworkBehaviour beh, int cmdHash)
		{
		}

		public void AddInternal(T item) { m_Objects.Add(item); }

		public T GetItem(int i) { return m_Objects[i]; }

		public void Add(T item) { m_Objects.Add(item); }

		public void Clear() { m_Objects.Clear(); }

		public T this[int i]
		{
			get { return m_Objects[i]; }
			set { m_Objects[i] = value; }
		}

		public void HandleMsg(NetworkReader reader)
		{
			Operation op = (Operation)reader.ReadByte();
			int itemIndex = (int)reader.ReadPackedUInt32();
			T item = op == Operation.OP_CLEAR || op == Operation.OP_REMOVEAT || op == Operation.OP_DIRTY ? default(T) : DeserializeItem(reader);
			switch (op)
			{
				case Operation.OP_ADD: m_Objects.Add(item); break;
				case Operation.OP_CLEAR: m_Objects.Clear(); break;
				case Operation.OP_INSERT: m_Objects.Insert(itemIndex, item); break;
				case Operation.OP_REMOVE: m_Objects.Remove(item); break;
				case Operation.OP_REMOVEAT: m_Objects.RemoveAt(itemIndex); break;
				case Operation.OP_SET: m_Objects[itemIndex] = item; break;
				case Operation.OP_DIRTY: break;
			}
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
			syncList.Clear();
			for (int i = 0; i < count; i++)
				syncList.AddInternal(syncList.DeserializeItem(reader));
		}

		public static void WriteInstance(NetworkWriter writer, SyncListInt items)
		{
			writer.Write((ushort)items.Count);
			for (int i = 0; i < items.Count; i++)
				items.SerializeItem(writer, items[i]);
		}
	}
}
