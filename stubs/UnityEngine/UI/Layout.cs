// Stand-in for the Unity engine (not the engine itself): CanvasScaler, AspectRatioFitter and the Shadow effect, holders of their settings; nothing is laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class CanvasScaler : UIBehaviour
	{
		public float matchWidthOrHeight;
	}

	public class AspectRatioFitter : UIBehaviour
	{
		public float aspectRatio = 1f;
	}

	public class Shadow : UIBehaviour
	{
		public Vector2 effectDistance = new Vector2(1f, -1f);
	}
}
