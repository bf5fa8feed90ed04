// Replacement for UnityScript.Lang.Extensions (the UnityScript runtime): the .length of arrays and strings.
namespace UnityScript.Lang
{
	public static class Extensions
	{
		public static int get_length(this System.Array a)
		{
			return a.Length;
		}

		public static int get_length(this string s)
		{
			return s.Length;
		}
	}
}
