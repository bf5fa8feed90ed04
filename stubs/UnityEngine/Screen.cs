// Stand-in for the Unity engine (not the engine itself): Screen and SystemInfo as plain values.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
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
			width = 1920; height = 1080; dpi = 96f; fullScreen = true; sleepTimeout = SleepTimeout.SystemSetting;
			orientation = ScreenOrientation.LandscapeLeft;
		}

		public static int width { get; private set; } = 1920;

		public static int height { get; private set; } = 1080;

		public static float dpi { get; set; } = 96f;

		public static bool fullScreen { get; set; } = true;

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }

		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }

		public static void SetResolution(int w, int h, bool full, int preferredRefreshRate) { SetResolution(w, h, full); }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return EngineHost.deviceModel; } }

		public static string deviceName { get { return "stand-in"; } }

		public static string deviceUniqueIdentifier { get { return EngineHost.deviceUniqueIdentifier; } }

		public static string operatingSystem { get { return "Linux (engine stand-in)"; } }

		public static string graphicsDeviceName { get { return "none (headless)"; } }

		public static string graphicsDeviceVersion { get { return "none"; } }

		public static int graphicsShaderLevel { get { return 30; } }
	}
}
