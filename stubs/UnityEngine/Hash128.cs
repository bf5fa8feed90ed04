// Stand-in for the Unity engine (not the engine itself): Hash128, 16 bytes written as 32 hex digits.
using System;
using System.Text;

namespace UnityEngine
{
	[Serializable]
	public struct Hash128 : IEquatable<Hash128>
	{
		ulong m_Low;
		ulong m_High;

		// Reads up to 32 hex digits in byte order; a missing or non-hex digit counts as 0.
		public static Hash128 Parse(string hashString)
		{
			Hash128 hash = new Hash128();
			if (hashString == null) return hash;
			for (int i = 0; i < 16; i++)
			{
				ulong b = (ulong)(Digit(hashString, i * 2) * 16 + Digit(hashString, i * 2 + 1));
				if (i < 8) hash.m_Low |= b << (8 * i);
				else hash.m_High |= b << (8 * (i - 8));
			}
			return hash;
		}

		static int Digit(string s, int index)
		{
			if (index >= s.Length) return 0;
			char c = s[index];
			if (c >= '0' && c <= '9') return c - '0';
			if (c >= 'a' && c <= 'f') return c - 'a' + 10;
			if (c >= 'A' && c <= 'F') return c - 'A' + 10;
			return 0;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(32);
			for (int i = 0; i < 16; i++)
			{
				ulong b = i < 8 ? (m_Low >> (8 * i)) & 0xFF : (m_High >> (8 * (i - 8))) & 0xFF;
				sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}

		public static bool operator ==(Hash128 a, Hash128 b) { return a.m_Low == b.m_Low && a.m_High == b.m_High; }
		public static bool operator !=(Hash128 a, Hash128 b) { return !(a == b); }
		public bool Equals(Hash128 other) { return this == other; }
		public override bool Equals(object obj) { return obj is Hash128 && this == (Hash128)obj; }
		public override int GetHashCode() { return m_Low.GetHashCode() ^ m_High.GetHashCode(); }
	}
}
