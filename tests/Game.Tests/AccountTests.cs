using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

/// <summary>The game on a phone, online with TestServer, at song select; and the player's login there.</summary>
public static class PhoneGame
{
	public const string User = "alice", Password = "secret", PlayerName = "Alice";
	const int Minute = 60 * 60;

	/// <summary>A new start in folder (a new process), from the title (a first start takes the first control option and
	/// no calibration) to song select, online; with the game's StreamingAssets or streamingAssets.</summary>
	public static void StartToSongSelect(string folder, string streamingAssets = null)
	{
		TestGame.NewProcess();
		Scenes.Setup(folder);
		if (streamingAssets != null)
			EngineHost.SetFolders(folder, streamingAssets, null, null);
		EngineHost.LoadScene(HelperConsts.TITLE_SCENE);
		TestGame.RunUntil(() => Scenes.title.startText.text == Lang.Str("title_start"), Minute, "the start button");
		Scenes.startButton.onClick.Invoke();
		if (Scenes.controlOptionButtons[0].gameObject.activeInHierarchy)
		{
			Scenes.controlOptionButtons[0].onClick.Invoke();
			TestGame.RunUntil(() => Scenes.refuseCalibrationButton.gameObject.activeInHierarchy, Minute, "the calibration suggestion");
			Scenes.refuseCalibrationButton.onClick.Invoke();
		}
		TestGame.RunUntil(Scenes.SongSelectReady, 2 * Minute, "song select");
		Assert.True(GlobalVars.online);
	}

	/// <summary>The login server's answer: for User with Password or with a token it gave, the player's record with
	/// the machine pass that the login sent (his token from then on); else "badpassword".</summary>
	public static void ServeLogin(TestServer server)
	{
		HashSet<string> tokens = new HashSet<string>();
		server.On("mobile_login.php", q =>
		{
			if (q["USER"] != User || (q["PASS"] != Password && !tokens.Contains(q["TOKEN"] ?? "")))
				return "invalid/badpassword";
			tokens.Add(q["MPASS"]);
			return "validregistered/42/" + q["MPASS"] + "**" + User + "**" + PlayerName + "**approved**1500**2**4**0**0**0**0**0**0**0**0**0";
		});
		// 12 songs played, game score 150, level 7, XP 3456 of 5000 for the next level.
		server.On("getusersongdata.php", q => q["PID"] == "42" ? "12**0**0**150**0**7**3456**3**5**10" : null);
		server.On(User + ".jpg", q => new Texture2D(128, 128).EncodeToPNG());
	}

	/// <summary>Logs in from the mobile menu's login window, as the player types it.</summary>
	public static void LogIn(string user, string password)
	{
		GlobalVars vars = GlobalVars.instance;
		vars.LoginButtonHit();
		vars.EnterUN(user);
		vars.EnterPW(password);
		vars.LoginSubmitButtonHit();
		EngineHost.RunUntil(() => HelperMethods.Decrypt(GlobalVars.playerLogin) || vars.loginErrorPopup.activeSelf, 600);
		EngineHost.RunFrames(10);
	}
}

/// <summary>The player's account: log in, register, log out, on the phone's mobile menu.</summary>
public class AccountTests
{
	static GlobalVars Vars { get { return GlobalVars.instance; } }

	static void ShowsError(string key)
	{
		Assert.True(Vars.loginErrorPopup.activeSelf);
		Assert.Equal(Lang.Str("mob_login_error"), Vars.loginErrorHeader.text);
		Assert.Equal(Lang.Str(key), Vars.loginErrorText.text);
	}

	[Fact]
	public void LoginShowsThePlayerAndIsKeptForTheNextStart()
	{
		string folder = TestGame.NewPersistentFolder();
		using (TestServer server = new TestServer())
		{
			PhoneGame.ServeLogin(server);
			PhoneGame.StartToSongSelect(folder);
			Assert.True(Vars.mobileLoginButton.gameObject.activeSelf);

			PhoneGame.LogIn(PhoneGame.User, PhoneGame.Password);
			Assert.True(HelperMethods.Decrypt(GlobalVars.playerLogin));
			Assert.Equal(42, GlobalVars.playerID);
			Assert.Equal(PhoneGame.PlayerName, Vars.mobileLoginName.text);
			Assert.True(Vars.mobileAccountInfo.gameObject.activeSelf);
			Assert.False(Vars.mobileLoginButton.gameObject.activeSelf);
			// Level, XP and the avatar come from the server.
			Assert.Equal("7", Vars.medalTextPlatforms[1].text);
			Assert.Equal(3456f, GlobalVars.playerNoteScore);
			Assert.True(GlobalVars.playerAvatarCustom);
			Assert.Equal(128, Vars.playerAvatar.width);
			Assert.Same(Vars.mobileAvatarSprite, Vars.mobileAvatar.sprite);
			// The user and his token are saved; the account page is his.
			Assert.Equal(PhoneGame.User, SaveData.GetString("mobile-login-un"));
			string token = SaveData.GetString("mobile-login-token");
			Assert.Contains("&MPASS=" + token, server.Requests("mobile_login.php")[0]);
			Vars.AccountOptionsButtonHit();
			Assert.Contains("USER=" + PhoneGame.User + "&TOKEN=" + token, EngineHost.openedURLs[EngineHost.openedURLs.Count - 1]);

			// The next start: once the client reaches the game server (played here), the saved token logs the player
			// in by itself, with the machine ID that the startup set.
			PhoneGame.StartToSongSelect(folder);
			TestGame.RunUntil(() => UNETClient.instance.client != null, 60 * 60, "a connection to the game server");
			NetworkClient.SimulateConnect();
			TestGame.RunUntil(() => HelperMethods.Decrypt(GlobalVars.playerLogin), 60 * 60, "the automatic login");
			Assert.NotEqual(0, GlobalVars.machineID);
			Assert.Contains(server.Requests("mobile_login.php"), r => r.Contains("&TOKEN=" + token + "&MID=" + GlobalVars.machineID + "&"));
			Assert.Equal(42, GlobalVars.playerID);
			Assert.Equal(PhoneGame.PlayerName, Vars.mobileLoginName.text);
		}
	}

	[Fact]
	public void BadPasswordShowsItsError()
	{
		using (TestServer server = new TestServer())
		{
			PhoneGame.ServeLogin(server);
			PhoneGame.StartToSongSelect(TestGame.NewPersistentFolder());
			PhoneGame.LogIn(PhoneGame.User, "wrong");
			ShowsError("mob_login_error_password");
			Assert.False(HelperMethods.Decrypt(GlobalVars.playerLogin));
			Assert.False(SaveData.HasKey("mobile-login-un"));
			Assert.True(Vars.mobileLoginWindow.gameObject.activeSelf);
		}
	}

	[Fact]
	public void RegistrationRefusesBadFieldsBeforeSendingThenLogsIn()
	{
		using (TestServer server = new TestServer())
		{
			PhoneGame.ServeLogin(server);
			server.On("mobile_register.php", q => q["USER"] == PhoneGame.User && q["PASS"] == PhoneGame.Password && q["EMAIL"] == "alice@mail.example" ? "registersuccess" : "invalid/nulluser");
			PhoneGame.StartToSongSelect(TestGame.NewPersistentFolder());
			// The login window's name and password go over to the register window.
			Vars.LoginButtonHit();
			Vars.EnterUN("al");
			Vars.EnterPW(PhoneGame.Password);
			Vars.LoginSignupButtonHit();
			Assert.True(Vars.mobileRegisterWindow.gameObject.activeSelf);
			Assert.Equal("al", Vars.regUsernameField.text);
			Vars.EnterRegisterEmailAddress("alice@mail.example");
			Vars.EnterRegisterPasswordMatch(PhoneGame.Password);
			Vars.RegisterButtonHit();
			ShowsError("web_error_usershort");

			Vars.EnterRegisterUsername(PhoneGame.User);
			Vars.EnterRegisterPasswordMatch("secreT");
			Vars.RegisterButtonHit();
			ShowsError("web_error_passmatch");
			EngineHost.RunFrames(5);
			Assert.Empty(server.Requests("mobile_register.php"));

			Vars.EnterRegisterPasswordMatch(PhoneGame.Password);
			Vars.RegisterButtonHit();
			EngineHost.RunUntil(() => HelperMethods.Decrypt(GlobalVars.playerLogin), 60);
			Assert.Single(server.Requests("mobile_register.php"));
			Assert.True(HelperMethods.Decrypt(GlobalVars.playerLogin));
			Assert.Equal(PhoneGame.User, SaveData.GetString("mobile-login-un"));
		}
	}

	[Fact]
	public void CancelledFacebookSignInSendsNothing()
	{
		using (TestServer server = new TestServer())
		{
			PhoneGame.ServeLogin(server);
			PhoneGame.StartToSongSelect(TestGame.NewPersistentFolder());
			int requests = server.Requests().Count;
			Vars.LoginButtonHit();
			Vars.LoginSignupButtonHit();
			Vars.RegisterWithFacebookButtonHit();
			EngineHost.RunFrames(10);
			// The stand-in's sign-in is cancelled: no error, and finishing a Facebook sign-up without its token does nothing.
			Assert.False(Vars.loginErrorPopup.activeSelf);
			Vars.EnterRegisterUsername(PhoneGame.User);
			Vars.FBSignupButtonHit();
			Vars.CancelSpecialLogin();
			EngineHost.RunFrames(10);
			Assert.False(Vars.mobileSpecialRegisterWindow.gameObject.activeSelf);
			Assert.False(HelperMethods.Decrypt(GlobalVars.playerLogin));
			Assert.DoesNotContain(server.Requests().Skip(requests), r => r.Contains("mobile_") || r.Contains("check_fb_user"));
		}
	}

	[Fact]
	public void LogoutClearsThePlayer()
	{
		using (TestServer server = new TestServer())
		{
			PhoneGame.ServeLogin(server);
			PhoneGame.StartToSongSelect(TestGame.NewPersistentFolder());
			PhoneGame.LogIn(PhoneGame.User, PhoneGame.Password);
			Assert.True(HelperMethods.Decrypt(GlobalVars.playerLogin));

			Vars.AccountSettingsHit();
			Assert.True(Vars.mobileLogoutWindow.gameObject.activeSelf);
			Vars.Logout();
			EngineHost.RunFrames(5);
			Assert.False(HelperMethods.Decrypt(GlobalVars.playerLogin));
			Assert.Equal(0, GlobalVars.playerID);
			Assert.Equal(GlobalVars.defaultHighScoreName, GlobalVars.playerName);
			Assert.Equal(Lang.Str("serv_net_connecting"), Vars.mobileLoginName.text);
			Assert.False(GlobalVars.playerAvatarCustom);
			Assert.False(Vars.mobileLogoutWindow.gameObject.activeSelf);
			Assert.False(Vars.mobileAccountInfo.gameObject.activeSelf);
			Assert.True(Vars.mobileLoginButton.gameObject.activeSelf);
			Assert.False(SaveData.HasKey("mobile-login-un"));
			Assert.False(SaveData.HasKey("mobile-login-token"));

			// Nothing is left to log in with when the game comes back to the foreground.
			int logins = server.Requests("mobile_login.php").Count;
			EngineHost.SetApplicationPaused(true);
			EngineHost.SetApplicationPaused(false);
			EngineHost.RunFrames(60);
			Assert.Equal(logins, server.Requests("mobile_login.php").Count);
			Assert.False(HelperMethods.Decrypt(GlobalVars.playerLogin));
		}
	}
}
