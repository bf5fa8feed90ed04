// Stand-in for the Unity engine (not the engine itself): Screen and SystemInfo as plain values.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		Landscape = 3,
		LandscapeRight = 4,
		AutoRotation = 5
	}

	public sealed class SleepTimeout
	{
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		internal static void Reset()
		{
			sleepTimeout = SleepTimeout.SystemSetting;
			orientation = ScreenOrientation.LandscapeLeft;
		}

		public static int width { get { return 1920; } }

		public static int height { get { return 1080; } }

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

		public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return EngineHost.deviceModel; } }

		public static string operatingSystem { get { return "Linux (engine stand-in)"; } }

		public static string graphicsDeviceName { get { return "none (headless)"; } }

		public static string graphicsDeviceVersion { get { return "none"; } }

		public static int graphicsShaderLevel { get { return 30; } }
	}
}
