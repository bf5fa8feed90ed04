// Stand-in for the Unity engine (not the engine itself): GameObject.
namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		public Transform transform;
	}
}
