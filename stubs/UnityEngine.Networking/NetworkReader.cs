// Stand-in for the Unity engine's networking layer (UNET), not the engine itself: NetworkReader.
// Reads back what NetworkWriter writes, in the same encodings.
using System;
using System.Text;

namespace UnityEngine.Networking
{
	public class NetworkReader
	{
		byte[] m_Buffer;
		int m_Position;

		public NetworkReader(byte[] buffer) { m_Buffer = buffer; }

		public NetworkReader(NetworkWriter writer) { m_Buffer = writer.ToArray(); }

		public byte ReadByte()
		{
			if (m_Position >= m_Buffer.Length)
				throw new IndexOutOfRangeException("NetworkReader:ReadByte out of range");
			return m_Buffer[m_Position++];
		}

		ulong ReadLittleEndian(int count)
		{
			ulong value = 0;
			for (int i = 0; i < count; i++)
				value |= (ulong)ReadByte() << (8 * i);
			return value;
		}

		public ushort ReadUInt16() { return (ushort)ReadLittleEndian(2); }
		public int ReadInt32() { return (int)ReadLittleEndian(4); }
		public float ReadSingle() { return BitConverter.UInt32BitsToSingle((uint)ReadLittleEndian(4)); }
		public double ReadDouble() { return BitConverter.UInt64BitsToDouble(ReadLittleEndian(8)); }
		public bool ReadBoolean() { return ReadByte() == 1; }

		public string ReadString()
		{
			ushort count = ReadUInt16();
			if (count == 0)
				return "";
			if (m_Position + count > m_Buffer.Length)
				throw new IndexOutOfRangeException("ReadString out of range: " + count);
			string value = Encoding.UTF8.GetString(m_Buffer, m_Position, count);
			m_Position += count;
			return value;
		}

		public NetworkInstanceId ReadNetworkId() { return new NetworkInstanceId(ReadPackedUInt32()); }

		public uint ReadPackedUInt32()
		{
			byte a0 = ReadByte();
			if (a0 < 241)
				return a0;
			byte a1 = ReadByte();
			if (a0 <= 248)
				return 240 + 256 * (uint)(a0 - 241) + a1;
			byte a2 = ReadByte();
			if (a0 == 249)
				return 2288 + 256 * (uint)a1 + a2;
			byte a3 = ReadByte();
			if (a0 == 250)
				return a1 + ((uint)a2 << 8) + ((uint)a3 << 16);
			byte a4 = ReadByte();
			if (a0 == 251)
				return a1 + ((uint)a2 << 8) + ((uint)a3 << 16) + ((uint)a4 << 24);
			throw new IndexOutOfRangeException("ReadPackedUInt32() failure: " + a0);
		}

		public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
		{
			TMsg msg = new TMsg();
			msg.Deserialize(this);
			return msg;
		}
	}
}
