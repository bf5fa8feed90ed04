// Stand-in for TextMesh Pro (not the package itself): the text components, which keep the text set on them.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		string m_text = "";

		public float fontSize = 36f;

		public virtual string text
		{
			get { return m_text; }
			set
			{
				string old = m_text;
				m_text = value;
				TextDisplay.Changed(this, old, m_text);
			}
		}

		public float preferredWidth { get { return TextDisplay.Width(m_text, fontSize); } }

		public float preferredHeight { get { return TextDisplay.Height(m_text, fontSize); } }

		/// <summary>The box the text would take, centred on the object.</summary>
		public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(preferredWidth, preferredHeight, 0f)); } }
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	[RequireComponent(typeof(MeshRenderer))]
	public class TextMeshPro : TMP_Text
	{
		public int sortingOrder;
	}

	public class TMP_InputField : Selectable
	{
		string m_Text = "";

		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}

	public class TMP_FontAsset : Object
	{
	}
}
