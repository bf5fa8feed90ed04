// Stand-in for the Unity engine (not the engine itself): AudioLowPassFilter, a holder of its settings (nothing is heard).
namespace UnityEngine
{
	public sealed class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000f;
	}
}
