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

		public static void IsTrue(bool condition) { if (!condition) Fail("Value was False"); }

		public static void IsTrue(bool condition, string message) { if (!condition) Fail(message); }

		public static void IsFalse(bool condition) { if (condition) Fail("Value was True"); }

		public static void IsFalse(bool condition, string message) { if (condition) Fail(message); }

		public static void IsNull(Object value) { if (value) Fail("Value was not Null"); }

		public static void IsNotNull(Object value) { if (!value) Fail("Value was Null"); }
	}
}
