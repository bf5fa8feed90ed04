// Stand-in for the Unity engine's networking layer (UNET), not the engine itself: NetworkWriter.
// Little-endian values, UNET's variable-length packed unsigned ints, strings as a ushort byte count and UTF-8.
using System;
using System.Text;

namespace UnityEngine.Networking
{
	public class NetworkWriter
	{
		byte[] m_Buffer;
		int m_Position;

		public NetworkWriter() { m_Buffer = new byte[64]; }

		public byte[] ToArray()
		{
			byte[] copy = new byte[m_Position];
			Array.Copy(m_Buffer, copy, m_Position);
			return copy;
		}

		void Grow(int count)
		{
			if (m_Position + count > m_Buffer.Length)
				Array.Resize(ref m_Buffer, Math.Max(m_Buffer.Length * 2, m_Position + count));
		}

		public void Write(byte value)
		{
			Grow(1);
			m_Buffer[m_Position++] = value;
		}

		void WriteLittleEndian(ulong value, int count)
		{
			for (int i = 0; i < count; i++)
				Write((byte)(value >> (8 * i)));
		}

		public void Write(short value) { WriteLittleEndian((ushort)value, 2); }
		public void Write(ushort value) { WriteLittleEndian(value, 2); }
		public void Write(int value) { WriteLittleEndian((uint)value, 4); }
		public void Write(float value) { WriteLittleEndian(BitConverter.SingleToUInt32Bits(value), 4); }
		public void Write(double value) { WriteLittleEndian(BitConverter.DoubleToUInt64Bits(value), 8); }
		public void Write(bool value) { Write((byte)(value ? 1 : 0)); }

		public void Write(string value)
		{
			if (value == null)
			{
				Write((ushort)0);
				return;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			// Up to 65535 bytes pass here; UNET rejects strings of 32768 bytes or more.
			if (bytes.Length > ushort.MaxValue)
				throw new IndexOutOfRangeException("Serialize(string) too long: " + bytes.Length);
			Write((ushort)bytes.Length);
			Write(bytes, bytes.Length);
		}

		public void Write(byte[] buffer, int count)
		{
			Grow(count);
			Array.Copy(buffer, 0, m_Buffer, m_Position, count);
			m_Position += count;
		}

		public void Write(NetworkInstanceId value) { WritePackedUInt32(value.Value); }

		// 0-240 in one byte; up to 2287 in two; up to 67823 in three; otherwise a marker (250, 251) and 3 or 4 bytes.
		public void WritePackedUInt32(uint value)
		{
			if (value <= 240)
			{
				Write((byte)value);
			}
			else if (value <= 2287)
			{
				Write((byte)((value - 240) / 256 + 241));
				Write((byte)((value - 240) % 256));
			}
			else if (value <= 67823)
			{
				Write((byte)249);
				Write((byte)((value - 2288) / 256));
				Write((byte)((value - 2288) % 256));
			}
			else if (value <= 16777215)
			{
				Write((byte)250);
				WriteLittleEndian(value, 3);
			}
			else
			{
				Write((byte)251);
				WriteLittleEndian(value, 4);
			}
		}
	}
}
