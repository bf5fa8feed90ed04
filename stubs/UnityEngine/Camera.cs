// Stand-in for the Unity engine (not the engine itself): Camera, a holder of its settings; nothing is rendered.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		bool m_CustomProjection;
		Matrix4x4 m_Projection;

		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public RenderingPath actualRenderingPath = RenderingPath.Forward;

		/// <summary>The first enabled camera, on an active object, tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
				{
					if (c.enabled && c.CompareTag("MainCamera")) return c;
				}
				return null;
			}
		}

		public float aspect { get { return Screen.width * rect.width / (Screen.height * rect.height); } }

		/// <summary>The perspective from fieldOfView, aspect and the clip planes, until one is set.</summary>
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (m_CustomProjection)
				{
					return m_Projection;
				}
				float f = 1f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
				Matrix4x4 m = new Matrix4x4();
				m[0, 0] = f / aspect;
				m[1, 1] = f;
				m[2, 2] = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane);
				m[2, 3] = -2f * farClipPlane * nearClipPlane / (farClipPlane - nearClipPlane);
				m[3, 2] = -1f;
				return m;
			}
			set
			{
				m_Projection = value;
				m_CustomProjection = true;
			}
		}
	}
}
