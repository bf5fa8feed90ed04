// Stand-in for the Unity engine (not the engine itself): Graphic and MaskableGraphic, the base of drawn UI parts (nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		Color m_Color = Color.white;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }

		Material m_Material;
		static Material s_DefaultGraphicMaterial;

		// As in Unity, a graphic with no material of its own reads the default one, shared by all.
		public virtual Material material { get { return m_Material != null ? m_Material : s_DefaultGraphicMaterial ?? (s_DefaultGraphicMaterial = new Material((Shader)null) { name = "Default UI Material" }); } set { m_Material = value; } }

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
