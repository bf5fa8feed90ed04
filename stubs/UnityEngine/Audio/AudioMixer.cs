// Stand-in for the Unity engine (not the engine itself): the UnityEngine.Audio namespace, which the game imports
// without using a type from it; AudioMixer is here so that the namespace exists.
namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
	}
}
