using System.Globalization;
using Google2u;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The language table and Lang.</summary>
public class LanguageTests
{
	[Fact]
	public void StrGivesEnglishTextFillsArgumentsAndNullForUnknownKey()
	{
		TestGame.Setup();
		Lang.ChangeLanguage((int)Localization.English);

		Assert.Equal("Press Start", Lang.Str("title_start"));
		Assert.Equal("Version 1.0.0", Lang.Str("title_version", "1.0.0"));
		Assert.Equal("Unlock: Alpha Hard at 80%", Lang.Str("mob_unlock_songrequirement", "Alpha ", "Hard", "80%"));
		Assert.Equal("rhythm, music, arcade", Lang.Str("store_keywords"));
		Assert.All(Languages.Instance.rowNames, key => Assert.False(string.IsNullOrEmpty(Lang.Str(key)), key));
		Assert.Null(Lang.Str("no_such_key"));
	}

	/// <summary>A new player gets the system's language on the title; the language menu moves to the next column,
	/// which the texts on screen show at once and a new run keeps over the system's language.</summary>
	[Fact]
	public void ChangingLanguageChangesColumnAndIsSaved()
	{
		string folder = TestGame.Setup();
		EngineHost.systemLanguage = SystemLanguage.Korean;
		try
		{
			EngineHost.LoadScene(HelperConsts.TITLE_SCENE);
			EngineHost.RunFrame();
			EngineHost.LoadScene(HelperConsts.TRANSITION_SCENE);
			TextMeshProUGUI label = Scenes.Create("LanguageName", null, typeof(RectTransform), typeof(TextMeshProUGUI), typeof(TextFormat)).GetComponent<TextMeshProUGUI>();
			label.GetComponent<TextFormat>().key = "lang_name";
			EngineHost.RunFrame();
			Assert.Equal("ko", Lang.Str("lang_id"));
			Assert.Equal("한국어", label.text);

			Scenes.root.GetComponent<Lang>().MenuIncrementLanguage();
			Assert.Equal("zh-CN", Lang.Str("lang_id"));
			Assert.Equal("中文", label.text);
			Assert.Equal("zh-CN", CultureInfo.CurrentUICulture.Name);

			// A new run: the language is read again from the save file.
			TestGame.NewProcess();
			Scenes.Setup(folder);
			EngineHost.LoadScene(HelperConsts.TITLE_SCENE);
			EngineHost.RunFrame();
			Assert.Equal(Localization.Chinese, Lang.GetCurrentLanguage());
			Assert.Equal("中文", Lang.Str("lang_name"));

			// After the last language comes the first.
			Lang.ChangeLanguage((int)Localization.Thai);
			Lang.IncrementLanguage();
			Assert.Equal("en", Lang.Str("lang_id"));
		}
		finally
		{
			Lang.ChangeLanguage((int)Localization.English);
		}
	}
}
