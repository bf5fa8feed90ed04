using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Shows the text of a language key on the text component of its GameObject (TextMesh Pro or UI
/// Text), at Start and again on FormatText, which Lang.ChangeLanguage sends after the language
/// changes.
/// </summary>
[System.Serializable]
public class TextFormat : MonoBehaviour {
	public string key;

	public virtual void Start() {
		FormatText();
	}

	public virtual void FormatText() {
		string text = Lang.Str(key);
		TMP_Text tmpText = GetComponent<TMP_Text>();
		if (tmpText != null) {
			tmpText.text = text;
		}
		Text uiText = GetComponent<Text>();
		if (uiText != null) {
			uiText.text = text;
		}
	}
}
