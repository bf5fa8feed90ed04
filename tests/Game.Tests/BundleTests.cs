using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>The version check and the asset bundles, online and offline.</summary>
public class BundleTests
{
	const int Minute = 60 * 60;
	// The one server name of the version check and of the bundles.
	const string Host = "game-server.example";
	// Where the game's own URLs put its data and its version check on that server (read from the code).
	static readonly string Data = new Uri((CodeStage.AntiCheat.ObscuredTypes.ObscuredString)typeof(AssetBundleManager).GetField("ONLINE_URL", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).AbsolutePath + "Android/";
	static readonly string VersionCheck = Data.Replace("gamedata/Android/", "access/unsecure/check_latest_version.php");
	static readonly string[] Bundles = { "all_song_instructions.nfmbundle", "song_selection_data_starter.nfmbundle.mono", "song_specific_data_starter.nfmbundle.mono" };

	static void RunCoroutine(System.Collections.IEnumerator routine, string what)
	{
		TestGame.RunCoroutine(AssetLoader.instance, routine, Minute, what);
	}

	[Fact]
	public void OfflineListGivesSongFilesBundleHashesAndThreeFreeSongs()
	{
		string persistent = TestGame.Setup();
		string streaming = Path.Combine(persistent, "StreamingAssets");
		Directory.CreateDirectory(Path.Combine(streaming, "all_song_instructions.nfmbundle"));
		File.WriteAllText(Path.Combine(streaming, "all_song_instructions.nfmbundle", "alpha.sm.txt"), "#TITLE:Alpha;");
		// Lines and ';' both separate entries; a bundle name's value is the entry after it; a chart named twice counts once.
		File.WriteAllText(Path.Combine(streaming, "offlinebundles.txt"),
			"all_song_instructions.nfmbundle;0123456789abcdef0123456789abcdef\r\n"
			+ "song_selection_data_alpha.nfmbundle.mono\n00000000000000000000000000000002\n\n"
			+ "alpha.sm.txt\nbeta.sm.txt\nalpha.sm.txt\rgamma.sm.txt\ndelta.sm.txt\n");
		EngineHost.SetFolders(persistent, streaming, null, null);
		EngineHost.LoadScene(HelperConsts.TRANSITION_SCENE);

		RunCoroutine(AssetLoader.instance.WaitForSongInstructionsToLoad(), "the instructions bundle");
		RunCoroutine(AssetLoader.instance.GetOfflineBundleList(), "the offline list");

		Assert.True(AssetBundleManager.instance.UsingOfflineBundles);
		Assert.Equal(new[] { "alpha.sm.txt", "beta.sm.txt", "gamma.sm.txt", "delta.sm.txt" }, AssetLoader.instance.GetSongFileNames());
		Assert.Equal("0123456789abcdef0123456789abcdef", SaveData.GetString("all_song_instructions.nfmbundle"));
		Assert.Equal("00000000000000000000000000000002", SaveData.GetString("song_selection_data_alpha.nfmbundle.mono"));
		Assert.Contains("0123456789abcdef0123456789abcdef", File.ReadAllText(Path.Combine(persistent, "savedata.txt")));
		Assert.Equal(new[] { "ALPHA", "BETA", "GAMMA" }, Array.ConvertAll(SongInfo.freeSongList, s => s.ToString()));
		Assert.Equal("#TITLE:Alpha;", AssetLoader.instance.GetSongInstructions("alpha.sm.txt"));
		Assert.Null(AssetLoader.instance.GetSongInstructions("beta.sm.txt"));
	}

	[Fact]
	public void OfflineSongGetsBannerCdSampleAndMusicFromItsBundles()
	{
		TestGame.StartToSongSelect();

		SongInfo song = Scenes.songSelect.songTransforms[0].GetComponent<SongInfo>();
		TestGame.RunUntil(() => song.banner != null && song.CDTitle != null && song.sample != null, Minute, "the song's selection data");
		Assert.Equal("starter", song.banner.name);
		Assert.Equal("starter-lo", song.CDTitle.name);
		Assert.Equal("starter-sample", song.sample.name);

		// Choosing the song loads its music bundle.
		SongInfo selected = Scenes.gameSettings.GetComponent<SongInfo>();
		Scenes.songSelect.StartCoroutine(Scenes.songSelect.SelectSong());
		Assert.Equal("starter.wav", selected.musicFileName.ToString());
		RunCoroutine(Assets.instance.LoadMusic(), "the song's music");
		Assert.Equal("starter", selected.music.name);
		Assert.True(selected.music.length > 4f);
	}

	[Fact]
	public void ServerThatDoesNotAnswerLeavesTheGameOfflineAndUpToDate()
	{
		TestGame.Setup();
		// A port that nothing listens on.
		int port = TestServer.FreePort();
		WWW.hostOverrides[Host] = "http://127.0.0.1:" + port;
		try
		{
			EngineHost.LoadScene(HelperConsts.TITLE_SCENE);
			EngineHost.RunFrame();
			Assert.Equal(Lang.Str("title_checkversion"), Scenes.title.startText.text);
			TestGame.RunUntil(() => Scenes.title.startText.text == Lang.Str("title_start"), Minute, "the version check");
			Assert.False(BundleVersionCheck.serverContactSuccess);
			Assert.True(BundleVersionCheck.UpToDate());

			Scenes.startButton.onClick.Invoke();
			Assert.True(Scenes.controlOptionButtons[0].gameObject.activeInHierarchy);
			Assert.Empty(EngineHost.openedURLs);
		}
		finally
		{
			WWW.hostOverrides.Remove(Host);
		}
	}

	// The game has 1.0.0; versions compare part by part.
	[Theory]
	[InlineData("1.0.1")]
	[InlineData("1.1")]
	public void NewerServerVersionMakesTheTitleAskForAnUpdate(string version)
	{
		TestGame.Setup();
		using (TestServer server = BundleServer(version))
		{
			EngineHost.LoadScene(HelperConsts.TITLE_SCENE);
			TestGame.RunUntil(() => Scenes.title.startText.text == Lang.Str("title_updateneeded"), Minute, "the version check");
			Assert.True(BundleVersionCheck.serverContactSuccess);
			Assert.Contains(VersionCheck + "?PLATFORM=ANDROID", server.Requests());

			// Start leads to the store instead of the game.
			Scenes.startButton.onClick.Invoke();
			EngineHost.RunFrames(2);
			Assert.StartsWith("market://details?id=", Assert.Single(EngineHost.openedURLs));
			Assert.False(Scenes.controlOptionButtons[0].gameObject.activeInHierarchy);
		}
	}

	[Fact]
	public void BundlesComeFromTheServerUntilARequestFailsThenFromStreamingAssets()
	{
		TestGame.Setup();
		// The server has no music bundle.
		using (TestServer server = BundleServer("1.0.0", "song_specific_data_starter.nfmbundle.mono"))
		{
			EngineHost.LoadScene(HelperConsts.TITLE_SCENE);
			TestGame.RunUntil(() => Scenes.title.startText.text == Lang.Str("title_start"), Minute, "the version check");
			EngineHost.LoadScene(HelperConsts.STARTUP_SCENE);
			TestGame.RunUntil(Scenes.SongSelectReady, 3 * Minute, "song select");
			Assert.Contains(Data + "Android", server.Requests());

			// Online: the chart and the selection data come from the server, and the manifest's hash is kept for later.
			Assert.Contains(Data + "all_song_instructions.nfmbundle", server.Requests());
			SongInfo song = Scenes.songSelect.songTransforms[0].GetComponent<SongInfo>();
			TestGame.RunUntil(() => song.banner != null, Minute, "the banner");
			Assert.Contains(Data + "song_selection_data_starter.nfmbundle.mono", server.Requests());
			Assert.False(AssetBundleManager.instance.UsingOfflineBundles);
			Assert.Equal(Hash(2), SaveData.GetString("song_selection_data_starter.nfmbundle.mono"));

			// The music request fails: the music comes from StreamingAssets, and so does every bundle after it.
			SongInfo selected = Scenes.gameSettings.GetComponent<SongInfo>();
			Scenes.songSelect.StartCoroutine(Scenes.songSelect.SelectSong());
			RunCoroutine(Assets.instance.LoadMusic(), "the song's music");
			Assert.True(AssetBundleManager.instance.UsingOfflineBundles);
			Assert.Equal("starter", selected.music.name);
			int requests = server.Requests().Count;
			AssetBundleManager.instance.UnloadAssetBundle("song_selection_data_starter.nfmbundle.mono", false);
			RunCoroutine(AssetLoader.instance.WaitForSongSelectionDataToLoad("starter", false), "the selection data again");
			Assert.NotNull(AssetLoader.instance.GetBannerImage("starter", "starter.png", false));
			Assert.Equal(requests, server.Requests().Count);
		}
	}

	// Unlike the hashes of the example's offline list.
	static string Hash(int i) { return (0xA0 + i).ToString("x32"); }

	/// <summary>
	/// The game's server with the latest version, and the example's bundles (zipped) with their manifest under
	/// gamedata/Android/, but for the missing ones. Everything else is not found: the game stays offline.
	/// </summary>
	static TestServer BundleServer(string version, params string[] missing)
	{
		TestServer server = new TestServer(false);
		server.On("check_latest_version.php", q => version);
		StringBuilder manifest = new StringBuilder();
		for (int i = 0; i < Bundles.Length; i++)
			manifest.Append(Bundles[i]).Append(": ").Append(Hash(i + 1)).Append('\n');
		server.On(Data + "Android", q => Zip(archive => Write(archive, "AssetBundleManifest", Encoding.UTF8.GetBytes(manifest.ToString()))));
		foreach (string bundle in Bundles)
		{
			string folder = Path.Combine(Scenes.StreamingAssetsFolder, bundle);
			if (Array.IndexOf(missing, bundle) < 0)
				server.On(Data + bundle, q => Zip(archive =>
				{
					foreach (string file in Directory.GetFiles(folder))
						Write(archive, Path.GetFileName(file), File.ReadAllBytes(file));
				}));
		}
		return server;
	}

	static byte[] Zip(Action<ZipArchive> fill)
	{
		MemoryStream stream = new MemoryStream();
		using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
			fill(archive);
		return stream.ToArray();
	}

	static void Write(ZipArchive archive, string name, byte[] bytes)
	{
		using (Stream s = archive.CreateEntry(name).Open())
			s.Write(bytes, 0, bytes.Length);
	}
}
