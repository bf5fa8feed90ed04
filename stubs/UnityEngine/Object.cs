// Stand-in for the Unity engine (not the engine itself): UnityEngine.Object.
namespace UnityEngine
{
	public class Object
	{
		public string name;
		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null); }
	}
}
