// Replacement for the ArabicSupport library's ArabicFixer: shapes Arabic text for engines that draw text left to right and letter by letter.
using System.Collections.Generic;
using System.Text;

namespace ArabicSupport
{
	public static class ArabicFixer
	{
		private const char Hamza = '\u0621';
		private const char Lam = '\u0644';
		private const char Tatweel = '\u0640';

		// Letters that join only to the letter before them: they have an isolated and a final form.
		// Every other letter from U+0622 to U+064A joins on both sides and has four forms.
		private const string RightJoining = "\u0622\u0623\u0624\u0625\u0627\u0629\u062F\u0630\u0631\u0632\u0648\u0649";

		// The alefs that make a ligature after lam, and the isolated form of each ligature (the final
		// form is the next code).
		private const string LigatureAlefs = "\u0622\u0623\u0625\u0627";
		private static readonly char[] LamAlefIsolated = { '\uFEF5', '\uFEF7', '\uFEF9', '\uFEFB' };

		// Isolated presentation form (Arabic Presentation Forms-B) of each letter from U+0621 to U+064A,
		// 0 where there is none. In that block the forms follow the letters' order, isolated, final
		// and for the dual-joining letters initial and medial, so the table is filled by counting.
		private static readonly char[] Isolated = new char[0x064A - 0x0621 + 1];

		static ArabicFixer()
		{
			Isolated[0] = '\uFE80';
			int form = 0xFE81;
			for (char c = '\u0622'; c <= '\u064A'; c++)
			{
				if (c >= '\u063B' && c <= Tatweel)
				{
					continue;
				}
				Isolated[c - Hamza] = (char)form;
				form += RightJoining.IndexOf(c) >= 0 ? 2 : 4;
			}
		}

		// Joins the letters (isolated, final, initial or medial form, lam-alef ligatures), drops the
		// diacritics unless showTashkeel, writes digits as Arabic-Indic ones when useHinduNumbers, and
		// puts each line that has Arabic in it into right-to-left order, keeping runs of Latin letters
		// and numbers in their own order. Text with no Arabic comes back unchanged.
		public static string Fix(string text, bool showTashkeel, bool useHinduNumbers)
		{
			if (string.IsNullOrEmpty(text) || !HasArabic(text))
			{
				return text;
			}
			string[] lines = text.Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i];
				string end = line.EndsWith("\r") ? "\r" : string.Empty;
				line = line.Substring(0, line.Length - end.Length);
				if (HasArabic(line))
				{
					line = ToVisualOrder(Shape(line, showTashkeel, useHinduNumbers));
				}
				lines[i] = line + end;
			}
			return string.Join("\n", lines);
		}

		private static string Shape(string line, bool showTashkeel, bool useHinduNumbers)
		{
			StringBuilder sb = new StringBuilder(line.Length);
			for (int i = 0; i < line.Length; i++)
			{
				char c = line[i];
				if (IsTashkeel(c))
				{
					if (showTashkeel)
					{
						sb.Append(c);
					}
					continue;
				}
				if (useHinduNumbers && c >= '0' && c <= '9')
				{
					sb.Append((char)('\u0660' + (c - '0')));
					continue;
				}
				if (IsolatedForm(c) == 0)
				{
					sb.Append(c);
					continue;
				}
				int prev = i - 1;
				while (prev >= 0 && IsTashkeel(line[prev]))
				{
					prev--;
				}
				int next = i + 1;
				while (next < line.Length && IsTashkeel(line[next]))
				{
					next++;
				}
				bool joinsPrev = c != Hamza && prev >= 0 && JoinsNext(line[prev]);
				if (c == Lam && next < line.Length && LigatureAlefs.IndexOf(line[next]) >= 0)
				{
					sb.Append((char)(LamAlefIsolated[LigatureAlefs.IndexOf(line[next])] + (joinsPrev ? 1 : 0)));
					if (showTashkeel)
					{
						sb.Append(line, i + 1, next - i - 1);
					}
					i = next;
					continue;
				}
				bool joinsNext = JoinsNext(c) && next < line.Length && IsolatedForm(line[next]) != 0 && line[next] != Hamza;
				int offset = joinsPrev ? (joinsNext ? 3 : 1) : (joinsNext ? 2 : 0);
				sb.Append((char)(IsolatedForm(c) + offset));
			}
			return sb.ToString();
		}

		// The line is read as a right-to-left paragraph: its pieces are laid out in reverse, where a
		// piece is a number, a run of Latin words (with the digits, spaces and signs between them), or
		// one other character with its diacritics. Brackets are mirrored.
		private static string ToVisualOrder(string line)
		{
			List<string> pieces = new List<string>();
			int i = 0;
			while (i < line.Length)
			{
				if (char.IsDigit(line[i]))
				{
					int j = i + 1;
					while (j < line.Length && (char.IsDigit(line[j]) || (".,:".IndexOf(line[j]) >= 0 && j + 1 < line.Length && char.IsDigit(line[j + 1]))))
					{
						j++;
					}
					pieces.Add(line.Substring(i, j - i));
					i = j;
				}
				else if (IsLeftToRight(line[i]))
				{
					int last = i;
					for (int k = i + 1; k < line.Length && !IsRightToLeft(line[k]); k++)
					{
						if (IsLeftToRight(line[k]))
						{
							last = k;
						}
					}
					pieces.Add(line.Substring(i, last - i + 1));
					i = last + 1;
				}
				else
				{
					int j = i + 1;
					while (j < line.Length && IsTashkeel(line[j]))
					{
						j++;
					}
					pieces.Add(Mirror(line[i]) + line.Substring(i + 1, j - i - 1));
					i = j;
				}
			}
			pieces.Reverse();
			return string.Concat(pieces);
		}

		private static char IsolatedForm(char c)
		{
			return c >= Hamza && c <= '\u064A' ? Isolated[c - Hamza] : '\0';
		}

		private static bool JoinsNext(char c)
		{
			return c == Tatweel || (IsolatedForm(c) != 0 && c != Hamza && RightJoining.IndexOf(c) < 0);
		}

		private static bool IsTashkeel(char c)
		{
			return (c >= '\u064B' && c <= '\u065F') || c == '\u0670';
		}

		private static bool IsArabic(char c)
		{
			return (c >= '\u0600' && c <= '\u06FF') || (c >= '\uFB50' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF');
		}

		private static bool IsRightToLeft(char c)
		{
			return IsArabic(c) && !char.IsDigit(c);
		}

		private static bool IsLeftToRight(char c)
		{
			return char.IsDigit(c) || (char.IsLetter(c) && !IsArabic(c));
		}

		private static bool HasArabic(string s)
		{
			foreach (char c in s)
			{
				if (IsRightToLeft(c))
				{
					return true;
				}
			}
			return false;
		}

		private static char Mirror(char c)
		{
			const string pairs = "()[]{}<>";
			int i = pairs.IndexOf(c);
			return i < 0 ? c : pairs[i ^ 1];
		}
	}
}
