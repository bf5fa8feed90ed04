using System.Text;

namespace StringBuilderExtensionMethods {

	/// <summary>
	/// StringBuilder helpers that append numbers digit by digit, so no string is made for them.
	/// </summary>
	public static class StringBuilderExtensionMethods {

		public static StringBuilder AppendNonAlloc(this StringBuilder sb, int value) {
			return AppendNonAlloc(sb, value, 1);
		}

		/// <summary>
		/// Appends value with at least digits digits, padded with leading zeros: 42 with 5 digits
		/// gives "00042", -42 gives "-00042". Longer values are appended whole.
		/// </summary>
		public static StringBuilder AppendNonAlloc(this StringBuilder sb, int value, uint digits) {
			if (value < 0) sb.Append('-');
			// Unsigned, so int.MinValue turns positive without overflow.
			uint magnitude = (value < 0) ? (uint)(-(long)value) : (uint)value;
			uint length = 1;
			for (uint rest = magnitude / 10; rest > 0; rest /= 10) length++;
			for (uint i = length; i < digits; i++) sb.Append('0');
			uint divisor = 1;
			for (uint i = 1; i < length; i++) divisor *= 10;
			for (; divisor > 0; divisor /= 10) sb.Append((char)('0' + (magnitude / divisor) % 10));
			return sb;
		}

		public static bool IsEmpty(this StringBuilder sb) {
			return sb.Length == 0;
		}

		/// <summary>
		/// The index of the first c at or after startIndex, or -1.
		/// </summary>
		public static int IndexOf(this StringBuilder sb, char c, int startIndex) {
			for (int i = startIndex; i < sb.Length; i++) {
				if (sb[i] == c) return i;
			}
			return -1;
		}
	}
}
