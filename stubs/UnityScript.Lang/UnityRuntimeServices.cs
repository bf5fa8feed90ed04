// Replacement for UnityScript.Lang.UnityRuntimeServices (the UnityScript runtime): the coroutine that yields nothing.
using System.Collections;

namespace UnityScript.Lang
{
	public static class UnityRuntimeServices
	{
		// Ends at once: MoveNext is always false.
		public static IEnumerator EmptyEnumerator
		{
			get { return new object[0].GetEnumerator(); }
		}
	}
}
