// Stand-in for the Unity engine (not the engine itself): UnityEngine.Assertions; the game names the namespace and calls nothing in it.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
