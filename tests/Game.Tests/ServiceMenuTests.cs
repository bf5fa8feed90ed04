using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Scene 4 reached as the player does: a new player's start to song select, then the settings button
/// (InputOptions.LoadServiceMenu). The cabinet buttons come through InputOptions from the keys that
/// GlobalVars binds to them once the Bluetooth controller is chosen in the controls menu: Up 6, Down 7,
/// Backslash or Escape 8, Return 9, z s x d c the lanes, 2 the coin.
/// </summary>
public static class ServiceScene
{
	public static Service Open()
	{
		GlobalVars.firstStartupValue = 1;
		TestGame.StartToSongSelect();
		InputOptions.instance.LoadServiceMenu();
		TestGame.RunUntil(() => Service.instance && Showing(Scenes.service, 0), 60, "the service menu");
		return Scenes.service;
	}

	/// <summary>The mobile controls menu cycles tap lanes → on-screen controller → Bluetooth; saved, the keys drive the buttons.</summary>
	public static Service OpenWithCabinetKeys()
	{
		Service service = Open();
		Menu(service, 4);
		service.MobileChangeOption(1);
		service.MobileChangeOption(1);
		service.MobileSaveSettings();
		EngineHost.RunFrames(10);
		Assert.True(GlobalVars.instance.bluetoothController);
		return service;
	}

	public static void Menu(Service service, int menu)
	{
		service.MobileChangeMenu(menu);
		TestGame.RunUntil(() => Showing(service, menu), 30, "mobile menu " + menu);
	}

	/// <summary>Only this mobile menu is shown (MobileChangeMenuLogic has switched to it).</summary>
	public static bool Showing(Service service, int menu)
	{
		for (int i = 0; i < service.mobileMenuScreens.Length; i++)
			if (service.mobileMenuScreens[i].activeSelf != (i == menu))
				return false;
		return true;
	}
}

/// <summary>The operator's service menu: the arcade pages moved through with the cabinet buttons.</summary>
public class ServiceMenuTests
{
	const KeyCode Up = KeyCode.UpArrow, Down = KeyCode.DownArrow, Enter = KeyCode.Return, Back = KeyCode.Escape;

	[Fact]
	public void CoinsPerCreditAndFreePlayAreSavedOnLeaving()
	{
		Service service = ServiceScene.OpenWithCabinetKeys();
		Assert.Equal(1, GlobalVars.instance.coinsPerCredit);
		Assert.False(GlobalVars.instance.freePlay);

		// Main menu row 4, coin options; on its row 1, 9 raises coins per credit and 8 credits per coin.
		TestGame.Tap(Down, 3);
		TestGame.Tap(Enter);
		Assert.Equal(2, Service.activeMenuPage);
		TestGame.Tap(Enter);
		TestGame.Tap(Enter);
		Assert.Equal(3, GlobalVars.instance.coinsPerCredit);
		Assert.Equal(1, GlobalVars.instance.creditsPerCoin);
		// Up from row 1 wraps to the back row.
		TestGame.Tap(Up);
		TestGame.Tap(Enter);
		Assert.Equal(0, Service.activeMenuPage);

		// Back on row 4; rows 9 and 11 are the next selectable ones before free play on 12 (blank rows are skipped).
		TestGame.Tap(Down, 6);
		TestGame.Tap(Enter);
		Assert.True(GlobalVars.instance.freePlay);
		Assert.Equal(0, SaveData.GetInt("options-main-freeplay"));

		// Return to game, the last row: 13, 14, 15, 20 (the offsets on 17 and 18 are blanked outside venues 9 and 12), 22.
		TestGame.Tap(Down, 5);
		TestGame.Tap(Enter);
		TestGame.RunUntil(() => SceneManager.GetActiveScene().buildIndex == HelperConsts.SELECT_SCENE, 600, "song select");
		Assert.Equal(state.songselect, GlobalVars.playerstate);
		Assert.Equal(3, SaveData.GetInt("options-coins-coinspercredit"));
		Assert.Equal(1, SaveData.GetInt("options-main-freeplay"));
	}

	[Fact]
	public void ResetSettingsNeedsASecondPress()
	{
		ServiceScene.OpenWithCabinetKeys();
		TestGame.Tap(Down, 7);
		Assert.Equal(1, GlobalVars.instance.coinsPerCredit);

		// The first press only asks for confirmation, and any other button withdraws the question.
		TestGame.Tap(Enter);
		TestGame.Tap(KeyCode.Z);
		TestGame.Tap(Enter);
		Assert.Equal(1, GlobalVars.instance.coinsPerCredit);
		TestGame.Tap(Enter);
		// The arcade defaults: two coins a credit.
		Assert.Equal(2, GlobalVars.instance.coinsPerCredit);
		Assert.Equal(2, SaveData.GetInt("options-coins-coinspercredit"));
	}

	[Fact]
	public void ButtonTestShowsAPressedLane()
	{
		Service service = ServiceScene.OpenWithCabinetKeys();
		TestGame.Tap(Down, 2);
		TestGame.Tap(Enter);
		Assert.Equal(1, Service.activeMenuPage);
		Color[] lanes = Assets.instance.noteColors;

		// Lane 2 (x) and the coin input (2) held.
		EngineHost.PressKey(KeyCode.X);
		EngineHost.PressKey(KeyCode.Alpha2);
		EngineHost.RunFrames(2);
		Assert.Equal(Color.Lerp(Color.black, lanes[2], 0.4f), LaneColor(service, 2));
		Assert.Equal(Color.Lerp(Color.black, lanes[1], 0.25f), LaneColor(service, 1));
		Assert.True(Lights.instance.flashTime[2] > 0f);
		Assert.Equal(Color.white, service.buttonGraphics[10].GetComponent<Image>().color);
		EngineHost.ReleaseKey(KeyCode.X);
		EngineHost.ReleaseKey(KeyCode.Alpha2);
		EngineHost.RunFrames(2);
		Assert.Equal(Color.Lerp(Color.black, lanes[2], 0.25f), LaneColor(service, 2));

		// Holding back and enter together leaves the test.
		TestGame.Tap(Back, Enter);
		Assert.Equal(0, Service.activeMenuPage);
	}

	static Color LaneColor(Service service, int lane)
	{
		return service.buttonGraphics[lane].GetComponent<Renderer>().sharedMaterials[1].color;
	}

	[Fact]
	public void BookkeepingTotalsTheCoinsOfEachMonth()
	{
		Service service = ServiceScene.OpenWithCabinetKeys();
		// Coins of March at 25 cents a credit, a free (service) credit, and an April coin worth two credits.
		LogManager.AddCoinEntry(new DateTime(2024, 3, 2, 10, 0, 0), 0.25f, 1f, false);
		LogManager.AddCoinEntry(new DateTime(2024, 3, 30, 23, 0, 0), 0.25f, 1f, false);
		LogManager.AddCoinEntry(new DateTime(2024, 3, 15, 12, 0, 0), 0.25f, 1f, true);
		LogManager.AddCoinEntry(new DateTime(2024, 4, 1, 9, 0, 0), 0.5f, 2f, false);

		// Row 1 of the main menu.
		TestGame.Tap(Enter);
		Assert.Equal(8, Service.activeMenuPage);
		string text = Regex.Replace(Regex.Replace(service.bookkeepingText.text, "<[^>]*>", " "), " +", " ").Replace(" \n", "\n").Trim();
		Assert.Equal(
			"Total\n Games Played 5\n Coins 3\n Service 1\n Earnings $ 1.00\n" +
			"\nApril 2024\n Games Played 2\n Coins 1\n Service 0\n Earnings $ 0.50\n" +
			"\nMarch 2024\n Games Played 3\n Coins 2\n Service 1\n Earnings $ 0.50", text);

		TestGame.Tap(Back);
		Assert.Equal(0, Service.activeMenuPage);
	}

	[Fact]
	public void DebugPageHidesTheGamePassword()
	{
		Service service = ServiceScene.OpenWithCabinetKeys();
		// A venue name from the server that holds the game's web password.
		GlobalVars.instance.gamePass = "operator:s3cret@";
		GlobalVars.venueName = "Arcade operator:s3cret@venue";
		// Holding back while pressing enter opens the debug page from any row.
		TestGame.Tap(Back, Enter);
		Assert.Equal(6, Service.activeMenuPage);
		Assert.Contains("Arcade ___:___@venue", service.debugText.text);
		Assert.DoesNotContain("s3cret", service.debugText.text);

		TestGame.Tap(Enter);
		Assert.Equal(0, Service.activeMenuPage);
		Assert.False(Service.inDebugMenu);
	}

	[Fact]
	public void NetworkScanWithoutTheWifiProgramLeavesThePageUsable()
	{
		Service service = ServiceScene.OpenWithCabinetKeys();
		List<string> logs = new List<string>();
		Application.logMessageReceived += (condition, stackTrace, type) => logs.Add(type + ": " + condition);

		TestGame.Tap(Down, 6);
		TestGame.Tap(Enter);
		Assert.Equal(5, Service.activeMenuPage);
		// Row 1, the mode: 9 goes on from wired to wireless, 8 back.
		Assert.Equal(NetworkMode.wired, GlobalVars.instance.networkMode);
		TestGame.Tap(Enter);
		Assert.Equal(NetworkMode.wireless, GlobalVars.instance.networkMode);
		TestGame.Tap(Back);
		Assert.Equal(NetworkMode.wired, GlobalVars.instance.networkMode);

		// Row 2 scans through the operator's script, whose program is not on this machine.
		TestGame.Tap(Down);
		TestGame.Tap(Enter);
		Assert.Contains(logs, log => log.StartsWith("Log: Service | QueryWirelessNetworkList(): No wifi-mock file exists"));
		Assert.Contains(logs, log => log.StartsWith("Exception: ") && log.Contains("D:/Python27/python"));
		Assert.Equal(0, service.networkEnum);
		Assert.Equal(service.networkMenuText, service.newNetworkMenuText);

		// The next row that can be chosen is the back row, and it still leaves.
		TestGame.Tap(Down);
		TestGame.Tap(Enter);
		Assert.Equal(0, Service.activeMenuPage);
	}
}
