// Stand-in for the Unity engine (not the engine itself): Time, advanced by a fixed step per frame so runs repeat exactly.
namespace UnityEngine
{
	public static class Time
	{
		internal static double s_Time, s_UnscaledTime, s_FixedTime, s_LevelLoadTime;
		internal static float s_DeltaTime, s_UnscaledDeltaTime;
		internal static int s_FrameCount;
		internal static bool s_InFixedStep;
		static float s_TimeScale = 1f;

		internal static void Reset()
		{
			s_Time = s_UnscaledTime = s_FixedTime = s_LevelLoadTime = 0;
			s_DeltaTime = s_UnscaledDeltaTime = 0f;
			s_FrameCount = 0;
			s_InFixedStep = false;
			s_TimeScale = 1f;
			fixedDeltaTime = 0.02f;
			maximumDeltaTime = 1f / 3f;
			captureFramerate = 0;
		}

		/// <summary>Starts a frame: the step is 1/captureFramerate when that is set, else EngineHost.frameStep.</summary>
		internal static void Advance()
		{
			s_FrameCount++;
			float step = captureFramerate > 0 ? 1f / captureFramerate : EngineHost.frameStep;
			s_UnscaledDeltaTime = step;
			s_UnscaledTime += step;
			s_DeltaTime = System.Math.Min(step, maximumDeltaTime) * s_TimeScale;
			s_Time += s_DeltaTime;
		}

		public static float time { get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); } }

		public static float deltaTime { get { return s_InFixedStep ? fixedDeltaTime : s_DeltaTime; } }

		public static float fixedTime { get { return (float)s_FixedTime; } }

		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float unscaledTime { get { return (float)s_UnscaledTime; } }

		public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }

		public static float timeSinceLevelLoad { get { return (float)(s_Time - s_LevelLoadTime); } }

		public static float smoothDeltaTime { get { return s_DeltaTime; } }

		public static float maximumDeltaTime { get; set; } = 1f / 3f;

		public static int frameCount { get { return s_FrameCount; } }

		public static int captureFramerate { get; set; }

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}
	}
}
