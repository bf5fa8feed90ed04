// Stand-in for the Unity engine (not the engine itself): TextMesh and the legacy GUI parts (GUIText, GUITexture, GUI); nothing is drawn.
namespace UnityEngine
{
	[RequireComponent(typeof(MeshRenderer))]
	public class TextMesh : Component
	{
		string m_Text = "";

		public Color color = Color.white;

		public string text
		{
			get { return m_Text; }
			set
			{
				string old = m_Text;
				m_Text = value;
				TextDisplay.Changed(this, old, m_Text);
			}
		}
	}

	public class GUIElement : Behaviour
	{
	}

	public class GUIText : GUIElement
	{
		string m_Text = "";

		public string text
		{
			get { return m_Text; }
			set
			{
				string old = m_Text;
				m_Text = value;
				TextDisplay.Changed(this, old, m_Text);
			}
		}
	}

	public class GUITexture : GUIElement
	{
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset;
	}

	public static class GUI
	{
		public static Color color = Color.white;
		public static int depth;

		public static void DrawTexture(Rect position, Texture image)
		{
		}
	}
}
