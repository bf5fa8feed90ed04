// Stand-in for the Unity engine (not the engine itself): Graphic and MaskableGraphic, the base of drawn UI parts (nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		Color m_Color = Color.white;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }

		public virtual Material material { get; set; }

		// RequireComponent gives the object a RectTransform in place of its Transform.
		public RectTransform rectTransform { get { return transform as RectTransform; } }

		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	/// <summary>The mesh a Graphic would fill; nothing is drawn, so it holds nothing.</summary>
	public class VertexHelper
	{
		public void Clear()
		{
		}
	}
}
