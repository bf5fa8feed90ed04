// Stand-in for the Unity engine (not the engine itself): the data of UI pointer events, which the host or a test fills in.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
	}

	public class PointerEventData : BaseEventData
	{
		/// <summary>Screen position of the pointer, in pixels.</summary>
		public Vector2 position;
		public Camera pressEventCamera;
		/// <summary>The object that receives the drag events of this pointer.</summary>
		public GameObject pointerDrag;
	}
}
