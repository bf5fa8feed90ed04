// Stand-in for the Unity engine (not the engine itself): Transform and RectTransform.
namespace UnityEngine
{
	public class Transform : Component
	{
	}

	public class RectTransform : Transform
	{
	}
}
