// Stand-in for the Unity engine (not the engine itself): the UI Text component, which keeps the text set on it.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		string m_Text = "";

		public int fontSize = 14;
		public bool supportRichText = true;

		public virtual string text
		{
			get { return m_Text; }
			set
			{
				string old = m_Text;
				m_Text = value ?? "";
				TextDisplay.Changed(this, old, m_Text);
			}
		}

		public float preferredWidth { get { return TextDisplay.Width(m_Text, fontSize); } }

		public float preferredHeight { get { return TextDisplay.Height(m_Text, fontSize); } }
	}
}
