/*
 * Fits a text component's scale to configured bounds and forces its capitalization, for uGUI Text,
 * TextMesh, TextMeshProUGUI or TextMeshPro. Reset finds which of the four components sits on the
 * object, stores the references and sets textType. OnEnable then uses textType to rewrite that
 * component's text through CaseFormat. Update, which also runs in edit mode, rescales only the UI
 * Text case: it picks the measured Text through GetReference, measures it with GetBound inside
 * ApplyScaling and writes the result to localScale. The static GetBound, GetReference and
 * ApplyScaling overloads repeat the same logic for each component type.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[ExecuteInEditMode]
[Serializable]
public class ScaleText : MonoBehaviour
{
	public Capitalization forceCapitalization;

	/// <summary>
	/// When false, Update never rescales; the constructor sets it to true.
	/// </summary>
	public bool rescaleOnUpdate;

	/// <summary>
	/// With both axes set to None, Update does nothing, and ApplyScaling passes a measured size of
	/// 1 for any unrestricted axis.
	/// </summary>
	public BoundsType restrictX;

	public float restrictXBounds;

	public BoundsType restrictY;

	public float restrictYBounds;

	public Vector2 initialScale;

	public Vector2[] textMeshProSprites;

	/// <summary>
	/// Reset sizes this array to one slot per Localization value, but only for the two TextMeshPro
	/// kinds.
	/// </summary>
	public TMP_FontAsset[] textMeshProFonts;

	[ReadOnlyAttribute]
	public Vector2 currentBounds;

	[ReadOnlyAttribute]
	public TextType textType;

	[ReadOnlyAttribute]
	public Text targetUIText;

	[ReadOnlyAttribute]
	public TextMesh targetTextMesh;

	[ReadOnlyAttribute]
	public TextMeshProUGUI targetTextMeshPro;

	[ReadOnlyAttribute]
	public TextMeshPro targetTextMeshProMesh;

	/// <summary>
	/// childCount and lastText are compared with the current hierarchy and text to decide whether
	/// Update rescales.
	/// </summary>
	private int childCount;

	private string lastText;

	private string thisText;

	public ScaleText()
	{
		rescaleOnUpdate = true;
		restrictX = BoundsType.None;
		restrictY = BoundsType.None;
		// The Vector3 literal converts to a Vector2 of (1, 1).
		initialScale = new Vector3(1, 1);
		textType = TextType.UI_Text;
	}

	/// <summary>
	/// Unity calls Reset when the component is added or reset in the editor. The checks run in
	/// priority order, so when several text components are present, the first found sets textType.
	/// All four references are still stored.
	/// </summary>
	public virtual void Reset()
	{
		targetUIText = (Text)GetComponent(typeof(Text));
		targetTextMesh = (TextMesh)GetComponent(typeof(TextMesh));
		targetTextMeshPro = (TextMeshProUGUI)GetComponent(typeof(TextMeshProUGUI));
		targetTextMeshProMesh = (TextMeshPro)GetComponent(typeof(TextMeshPro));
		if (targetUIText != null)
		{
			textType = TextType.UI_Text;
		}
		else if (targetTextMesh != null)
		{
			textType = TextType.Text_Mesh;
		}
		else if (targetTextMeshPro != null)
		{
			textType = TextType.Text_Mesh_Pro;
			textMeshProFonts = new TMP_FontAsset[Enum.GetValues(typeof(Localization)).Length];
		}
		else if (targetTextMeshProMesh != null)
		{
			textType = TextType.Text_Mesh_Pro_Mesh;
			textMeshProFonts = new TMP_FontAsset[Enum.GetValues(typeof(Localization)).Length];
		}
	}

	public virtual void Update()
	{
		// Nothing is rescaled unless at least one axis is restricted, and only the UI_Text type is
		// handled here.
		if (rescaleOnUpdate && (restrictX != BoundsType.None || restrictY != BoundsType.None))
		{
			TextType textType = this.textType;
			// Rescales when the child count differs from the stored one or the text differs from
			// lastText.
			if (textType == TextType.UI_Text && (transform.childCount != childCount || !string.Equals(targetUIText.text, lastText)))
			{
				childCount = transform.childCount;
				// A child Text may replace the object's own Text as the measured target, so the
				// reference is refreshed before measuring.
				targetUIText = GetReference(gameObject, targetUIText);
				transform.localScale = ApplyScaling(targetUIText, initialScale, new Vector2(restrictXBounds, restrictYBounds), restrictX, restrictY);
			}
		}
	}

	public static float GetBound(Text textTypeIn, bool isX)
	{
		// Width is returned only for isX with a positive preferred width. Otherwise it returns the
		// preferred height if positive, else 0, so isX with width 0 and height 20 yields 20.
		return (!isX || textTypeIn.preferredWidth <= 0) ? ((textTypeIn.preferredHeight > 0) ? textTypeIn.preferredHeight : 0) : textTypeIn.preferredWidth;
	}

	public static float GetBound(TextMesh textTypeIn, bool isX)
	{
		// Measures the renderer's world-space bounds, with the same fallback from x to y to 0 as
		// above.
		Renderer renderer = (Renderer)textTypeIn.gameObject.GetComponent(typeof(Renderer));
		if (isX && renderer.bounds.size.x > 0)
		{
			return renderer.bounds.size.x;
		}
		return (renderer.bounds.size.y > 0) ? renderer.bounds.size.y : 0;
	}

	public static float GetBound(TextMeshPro textTypeIn, bool isX)
	{
		Renderer renderer = (Renderer)textTypeIn.gameObject.GetComponent(typeof(Renderer));
		if (isX && renderer.bounds.size.x > 0)
		{
			return renderer.bounds.size.x;
		}
		return (renderer.bounds.size.y > 0) ? renderer.bounds.size.y : 0;
	}

	public static float GetBound(TextMeshProUGUI textTypeIn, bool isX)
	{
		// Uses the text's own bounds rather than a renderer, with the same fallback from x to y to
		// 0.
		if (isX && textTypeIn.bounds.size.x > 0)
		{
			return textTypeIn.bounds.size.x;
		}
		return (textTypeIn.bounds.size.y > 0) ? textTypeIn.bounds.size.y : 0;
	}

	public static Text GetReference(GameObject sourceObj, Text textComIn)
	{
		// With no children, the object's own component is returned, which may be null, and
		// textComIn is ignored.
		if (sourceObj.transform.childCount == 0)
		{
			return (Text)sourceObj.GetComponent(typeof(Text));
		}
		Text[] childTexts = (Text[])sourceObj.GetComponentsInChildren(typeof(Text));
		Text[] candidates = childTexts;
		foreach (Text candidate in candidates)
		{
			// GetComponentsInChildren also returns the component on sourceObj itself, so that one
			// is skipped in favour of a child.
			if (candidate.gameObject == sourceObj)
			{
				continue;
			}
			// Children with zero preferred width or height are skipped; if no child qualifies, the
			// passed-in reference is kept.
			if (candidate.preferredWidth <= 0 || candidate.preferredHeight <= 0)
			{
				continue;
			}
			return candidate;
		}
		return textComIn;
	}

	public static TextMeshProUGUI GetReference(GameObject sourceObj, TextMeshProUGUI textComIn)
	{
		if (sourceObj.transform.childCount == 0)
		{
			return (TextMeshProUGUI)sourceObj.GetComponent(typeof(TextMeshProUGUI));
		}
		TextMeshProUGUI[] childTexts = (TextMeshProUGUI[])sourceObj.GetComponentsInChildren(typeof(TextMeshProUGUI));
		TextMeshProUGUI[] candidates = childTexts;
		foreach (TextMeshProUGUI candidate in candidates)
		{
			if (candidate.gameObject == sourceObj)
			{
				continue;
			}
			// Here a usable child needs positive bounds on both axes.
			if (candidate.bounds.size.x <= 0f || candidate.bounds.size.y <= 0f)
			{
				continue;
			}
			return candidate;
		}
		return textComIn;
	}

	public static TextMeshPro GetReference(GameObject sourceObj, TextMeshPro textComIn)
	{
		if (sourceObj.transform.childCount == 0)
		{
			return (TextMeshPro)sourceObj.GetComponent(typeof(TextMeshPro));
		}
		Component[] componentsInChildren = sourceObj.GetComponentsInChildren(typeof(TextMeshPro));
		Component[] array = componentsInChildren;
		int i = 0;
		while (i < array.Length)
		{
			if (((TextMeshPro)array[i]).gameObject == sourceObj)
			{
				i++;
				continue;
			}
			// The mesh-based overloads test for non-empty text instead of measured size.
			if (string.IsNullOrEmpty(((TextMeshPro)array[i]).text))
			{
				i++;
				continue;
			}
			return (TextMeshPro)array[i];
		}
		return textComIn;
	}

	public static TextMesh GetReference(GameObject sourceObj, TextMesh textComIn)
	{
		if (sourceObj.transform.childCount == 0)
		{
			return (TextMesh)sourceObj.GetComponent(typeof(TextMesh));
		}
		Component[] componentsInChildren = sourceObj.GetComponentsInChildren(typeof(TextMesh));
		Component[] array = componentsInChildren;
		int i = 0;
		while (i < array.Length)
		{
			if (((TextMesh)array[i]).gameObject == sourceObj)
			{
				i++;
				continue;
			}
			if (string.IsNullOrEmpty(((TextMesh)array[i]).text))
			{
				i++;
				continue;
			}
			return (TextMesh)array[i];
		}
		return textComIn;
	}

	public virtual void OnEnable()
	{
		// Rewrites the text of whichever component textType names, so textType and its reference
		// must already be set, by Reset or the inspector.
		TextType textType = this.textType;
		if (textType == TextType.UI_Text)
		{
			targetUIText.text = CaseFormat(targetUIText.text, forceCapitalization);
		}
		else if (textType == TextType.Text_Mesh)
		{
			targetTextMesh.text = CaseFormat(targetTextMesh.text, forceCapitalization);
		}
		else if (textType == TextType.Text_Mesh_Pro)
		{
			targetTextMeshPro.text = CaseFormat(targetTextMeshPro.text, forceCapitalization);
		}
		else if (textType == TextType.Text_Mesh_Pro_Mesh)
		{
			targetTextMeshProMesh.text = CaseFormat(targetTextMeshProMesh.text, forceCapitalization);
		}
	}

	public static string CaseFormat(string stringIn, Capitalization forceCapitalizationIn)
	{
		// None and any other value return the input unchanged. Upper, Lower and TitleCase use the
		// current culture, so TitleCase turns "hello world" into "Hello World".
		switch (forceCapitalizationIn)
		{
		case Capitalization.None:
			break;
		case Capitalization.Upper:
			return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToUpper(stringIn);
		case Capitalization.Lower:
			return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToLower(stringIn);
		case Capitalization.TitleCase:
			return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(stringIn);
		case Capitalization.SentenceCase:
			return FirstLetterToUpper(stringIn);
		}
		return stringIn;
	}

	public static Vector3 ApplyScaling(Text textTypeIn, Vector2 initialScaleIn, Vector2 restrictBoundsIn, BoundsType restrictXIn, BoundsType restrictYIn)
	{
		// result2 holds the measured sizes, and an unrestricted axis keeps 1. Both axes go through
		// Helpers.ScaleMultiple with their bound and mode, and the z scale is always 1.
		Vector2 result = new Vector2(1, 1);
		Vector2 result2 = new Vector2(1, 1);
		if (restrictXIn != BoundsType.None)
		{
			result2.x = GetBound(textTypeIn, true);
		}
		if (restrictYIn != BoundsType.None)
		{
			result2.y = GetBound(textTypeIn, false);
		}
		result.x = Helpers.ScaleMultiple(result2.x, restrictBoundsIn.x, restrictXIn);
		result.y = Helpers.ScaleMultiple(result2.y, restrictBoundsIn.y, restrictYIn);
		return new Vector3(result.x, result.y, 1f);
	}

	public static Vector3 ApplyScaling(TextMesh textTypeIn, Vector2 initialScaleIn, Vector2 restrictBoundsIn, BoundsType restrictXIn, BoundsType restrictYIn)
	{
		Vector2 result = new Vector2(1, 1);
		Vector2 result2 = new Vector2(1, 1);
		if (restrictXIn != BoundsType.None)
		{
			result2.x = GetBound(textTypeIn, true);
		}
		if (restrictYIn != BoundsType.None)
		{
			result2.y = GetBound(textTypeIn, false);
		}
		result.x = Helpers.ScaleMultiple(result2.x, restrictBoundsIn.x, restrictXIn);
		result.y = Helpers.ScaleMultiple(result2.y, restrictBoundsIn.y, restrictYIn);
		return new Vector3(result.x, result.y, 1f);
	}

	public static Vector3 ApplyScaling(TextMeshPro textTypeIn, Vector2 initialScaleIn, Vector2 restrictBoundsIn, BoundsType restrictXIn, BoundsType restrictYIn)
	{
		Vector2 result = new Vector2(1, 1);
		Vector2 result2 = new Vector2(1, 1);
		if (restrictXIn != BoundsType.None)
		{
			result2.x = GetBound(textTypeIn, true);
		}
		if (restrictYIn != BoundsType.None)
		{
			result2.y = GetBound(textTypeIn, false);
		}
		result.x = Helpers.ScaleMultiple(result2.x, restrictBoundsIn.x, restrictXIn);
		result.y = Helpers.ScaleMultiple(result2.y, restrictBoundsIn.y, restrictYIn);
		return new Vector3(result.x, result.y, 1f);
	}

	public static Vector3 ApplyScaling(TextMeshProUGUI textTypeIn, Vector2 initialScaleIn, Vector2 restrictBoundsIn, BoundsType restrictXIn, BoundsType restrictYIn)
	{
		Vector2 result = new Vector2(1, 1);
		Vector2 result2 = new Vector2(1, 1);
		if (restrictXIn != BoundsType.None)
		{
			result2.x = GetBound(textTypeIn, true);
		}
		if (restrictYIn != BoundsType.None)
		{
			result2.y = GetBound(textTypeIn, false);
		}
		result.x = Helpers.ScaleMultiple(result2.x, restrictBoundsIn.x, restrictXIn);
		result.y = Helpers.ScaleMultiple(result2.y, restrictBoundsIn.y, restrictYIn);
		return new Vector3(result.x, result.y, 1f);
	}

	public static string FirstLetterToUpper(string str)
	{
		if (str != null)
		{
			// For strings longer than one character, only the first character is uppercased and
			// the rest is kept, so "hello" becomes "Hello". Empty or one-character strings go
			// whole through the culture's ToUpper, and null returns null.
			int num = str.Length;
			if (num > 1)
			{
				if (System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft)
				{
					return char.ToUpper(str[0]) + str.Substring(1);
				}
				return char.ToUpper(str[0]) + str.Substring(1);
			}
			return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToUpper(str);
		}
		return null;
	}

	public virtual void Main()
	{
	}
}
