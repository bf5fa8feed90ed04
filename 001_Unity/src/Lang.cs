/*
 * Static localization helper. Str finds a row by key in the Languages table and returns the column
 * chosen by the current Localization value, which is read from SaveData once and cached in a
 * static field. ChangeLanguage sets that field, makes every active TextFormat reformat through
 * SendMessage("FormatText"), sets the thread UI culture from the table's "lang_id" entry, saves
 * the choice and refreshes XP text. SetDefaultLanguage picks a language from the system language
 * only when nothing is saved yet.
 */
using UnityEngine;

using Google2u;

[System.Serializable]
public class Lang : MonoBehaviour {
	[System.NonSerialized]
	public static Localization language;

	/// <summary>
	/// After the first read this stays true, so later reads return the static field, which
	/// ChangeLanguage updates.
	/// </summary>
	[System.NonSerialized]
	static bool languagePulled;

	public static Localization GetCurrentLanguage() {
		if (!languagePulled) {
			// The current field value is the fallback, so a missing key keeps the language already
			// held.
			language = (Localization) SaveData.GetInt("options-main-language", (int) language);
			languagePulled = true;
		}

		return language;
	}

	public static string Str(string input) {
		LanguagesRow curLangRow;
		string translatedString;
		// A key not in rowNames returns null instead of reaching GetRow.
		if (System.Array.IndexOf(Languages.Instance.rowNames, input) != -1) {
			curLangRow = Languages.Instance.GetRow(input);
		} else {
			return null;
		}

		// The column index is the enum's integer value, e.g. a language whose value is 2 reads
		// column 2.
		translatedString = curLangRow[(int) GetCurrentLanguage()];

		return translatedString;
	}

	//Overload Str, as it calls string.format() so that it could display variables
	public static string Str(string input, object arg1) {
		return string.Format(Str(input), arg1);
	}

	public static string Str(string input, object arg1, object arg2) {
		return string.Format(Str(input), arg1, arg2);
	}

	public static string Str(string input, object arg1, object arg2, object arg3) {
		return string.Format(Str(input), arg1, arg2, arg3);
	}

	public static void ChangeLanguage(int targetLang) {
		// An index at or past the number of Localization values falls back to 0.
		if (targetLang >= System.Enum.GetValues(typeof(Localization)).Length) {
			targetLang = 0;
		}

		language = (Localization) targetLang;
		//Force-redraw all of the text fields via Lang.Str()
		var items = (TextFormat[]) (UnityEngine.Object.FindObjectsOfType(typeof(TextFormat)));
		for (var i = 0; i < items.Length; i++) {
			items[i].gameObject.SendMessage("FormatText");
		}

		// This has to come after the assignment above, so "lang_id" is read in the new language.
		System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo(Lang.Str("lang_id"));

		//Save our language to disk
		var selectedLang = (int) language;
		SaveData.SetInt("options-main-language", selectedLang);
		SaveData.Save();
		// GlobalVars may not exist yet, for example when called through SetDefaultLanguage at
		// startup.
		if (GlobalVars.instance != null) {
			GlobalVars.instance.SetXP();
		}

		Debug.Log("New language: " + language);
	}

	public static void IncrementLanguage() {
		var selectedLang = (int) language;
		selectedLang++;
		if (selectedLang >= System.Enum.GetValues(typeof(Localization)).Length) {
			selectedLang = 0;
		}

		ChangeLanguage(selectedLang);
	}

	public virtual void MenuIncrementLanguage() {
		IncrementLanguage();
	}

	public static void SetDefaultLanguage() {
		if (!SaveData.HasKey("options-main-language")) {
			ChangeLanguage((int) GetLanguageBySystemLanguage(Application.systemLanguage));
		}
	}

	/// <summary>
	/// Any system language not listed maps to English.
	/// </summary>
	public static Localization GetLanguageBySystemLanguage(SystemLanguage systemLanguage) {
		var language = Localization.English;
		switch (systemLanguage) {
			case SystemLanguage.English:
				language = Localization.English;
				break;
			case SystemLanguage.Korean:
				language = Localization.Korean;
				break;
			case SystemLanguage.Chinese:
				language = Localization.Chinese;
				break;
			case SystemLanguage.Japanese:
				language = Localization.Japanese;
				break;
			case SystemLanguage.German:
				language = Localization.German;
				break;
			case SystemLanguage.French:
				language = Localization.French;
				break;
			case SystemLanguage.Spanish:
				language = Localization.Spanish;
				break;
			case SystemLanguage.Russian:
				language = Localization.Russian;
				break;
			case SystemLanguage.Italian:
				language = Localization.Italian;
				break;
			case SystemLanguage.Arabic:
				language = Localization.Arabic;
				break;
			case SystemLanguage.Indonesian:
				language = Localization.Indonesian;
				break;
			case SystemLanguage.Thai:
				language = Localization.Thai;
				break;
		}

		return language;
	}
}
