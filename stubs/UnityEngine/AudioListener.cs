// Stand-in for the Unity engine (not the engine itself): AudioListener, AudioSettings and AudioConfiguration.
namespace UnityEngine
{
	public class AudioListener : Behaviour
	{
		static bool s_Pause;

		public static float volume = 1f;

		// Pausing freezes every AudioSource that does not ignore the listener's pause.
		public static bool pause
		{
			get { return s_Pause; }
			set
			{
				if (value == s_Pause) return;
				AudioSource.RebaseAll();
				s_Pause = value;
			}
		}
	}

	public struct AudioConfiguration
	{
		public int dspBufferSize;
	}

	public sealed class AudioSettings
	{
		static AudioConfiguration s_Config = new AudioConfiguration { dspBufferSize = 1024 };

		public static AudioConfiguration GetConfiguration() { return s_Config; }

		public static bool Reset(AudioConfiguration config)
		{
			s_Config = config;
			return true;
		}

		public static void GetDSPBufferSize(out int bufferLength, out int numBuffers)
		{
			bufferLength = s_Config.dspBufferSize;
			numBuffers = 4;
		}
	}
}
