// Stand-in for the Unity engine (not the engine itself): UnityEngine.Assertions; a failed assertion is logged as Unity does by default.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static bool raiseExceptions;

		static void Fail(string message)
		{
			if (raiseExceptions) throw new System.Exception("Assertion failed. " + message);
			Debug.LogAssertion("Assertion failed. " + message);
		}

		public static void IsNull(Object value) { if (value) Fail("Value was not Null"); }
	}
}
