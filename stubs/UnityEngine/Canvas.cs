// Stand-in for the Unity engine (not the engine itself): Canvas and RectTransformUtility; nothing is laid out or drawn.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public Camera worldCamera;
	}

	public static class RectTransformUtility
	{
		/// <summary>
		/// The screen point as a point in the rectangle's own space, taking the screen plane as the
		/// rectangle's world plane (as on a screen-space canvas); the camera is not used.
		/// </summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
			localPoint = new Vector2(local.x, local.y);
			return true;
		}
	}
}
