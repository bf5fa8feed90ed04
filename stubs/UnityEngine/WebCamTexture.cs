// Stand-in for the Unity engine (not the engine itself): WebCamTexture and WebCamDevice. The camera is a device:
// the host sets the list of cameras (WebCamTexture.devices) and the picture they show (WebCamTexture.SetFrame).
namespace UnityEngine
{
	public struct WebCamDevice
	{
		readonly string m_Name;
		readonly bool m_IsFrontFacing;

		/// <summary>Host-side: a camera for WebCamTexture.devices.</summary>
		public WebCamDevice(string name, bool isFrontFacing)
		{
			m_Name = name;
			m_IsFrontFacing = isFrontFacing;
		}

		public string name { get { return m_Name; } }
		public bool isFrontFacing { get { return m_IsFrontFacing; } }
	}

	public sealed class WebCamTexture : Texture
	{
		static Color32[] s_Frame;
		static int s_FrameWidth;
		static int s_FrameHeight;
		static int s_FrameVersion;

		/// <summary>Host-side setting: the cameras this machine has (none unless the host sets them).</summary>
		public static WebCamDevice[] devices = new WebCamDevice[0];

		/// <summary>Host-side: the picture every playing camera now shows (rows bottom to top, as Unity's).</summary>
		public static void SetFrame(Color32[] pixels, int width, int height)
		{
			s_Frame = pixels;
			s_FrameWidth = width;
			s_FrameHeight = height;
			s_FrameVersion++;
		}

		int m_ReadVersion;

		public string deviceName;
		public float requestedFPS;
		public bool isPlaying { get; private set; }
		public int videoRotationAngle { get { return 0; } }
		public bool videoVerticallyMirrored { get { return false; } }

		public WebCamTexture() { }
		public WebCamTexture(string deviceName) { this.deviceName = deviceName; }

		bool HasFrame { get { return isPlaying && s_Frame != null; } }

		// Until a camera gives a picture, its size is Unity's 16 by 16.
		public override int width { get { return HasFrame ? s_FrameWidth : 16; } set { } }
		public override int height { get { return HasFrame ? s_FrameHeight : 16; } set { } }

		public bool didUpdateThisFrame { get { return HasFrame && m_ReadVersion != s_FrameVersion; } }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }

		public Color32[] GetPixels32() { return GetPixels32(null); }
		public Color32[] GetPixels32(Color32[] colors)
		{
			int count = width * height;
			if (colors == null || colors.Length < count) colors = new Color32[count];
			if (HasFrame) System.Array.Copy(s_Frame, colors, System.Math.Min(count, s_Frame.Length));
			m_ReadVersion = s_FrameVersion;
			return colors;
		}
	}
}
