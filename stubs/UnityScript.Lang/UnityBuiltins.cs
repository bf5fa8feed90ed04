// Replacement for UnityScript.Lang.UnityBuiltins (the UnityScript runtime): the number conversions that the scripts call.
namespace UnityScript.Lang
{
	public static class UnityBuiltins
	{
		// The scripts pass only numbers here: a float becomes an int by dropping its fraction,
		// an int becomes a float as it is.
		public static int parseInt(float value)
		{
			return (int)value;
		}

		public static float parseFloat(int value)
		{
			return value;
		}
	}
}
