using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The chart reader: TranslateSM.LoadSong and WriteNotefield, called as song select and gameplay call them,
/// on the charts of data/songs, which stands as StreamingAssets (its folder all_song_instructions.nfmbundle is the
/// song instructions bundle, loaded offline).
/// </summary>
public class ChartTests
{
	/// <summary>The persistent root (with "Game Settings") and the chart reader on "Gameplay Settings", as in scene 3,
	/// with the note prefabs that the gameplay scene gives the root's Assets.</summary>
	static TranslateSM Reader()
	{
		string folder = TestGame.Setup();
		EngineHost.SetFolders(folder, TestGame.Data("songs"), null, null);
		EngineHost.LoadScene(HelperConsts.TRANSITION_SCENE);
		Assets.instance.notePrefab = EngineHost.CreatePrefab("Note", typeof(Note));
		Assets.instance.noteHoldPrefab = EngineHost.CreatePrefab("Hold", typeof(Note));
		Assets.instance.noteHoldConnectorPrefab = EngineHost.CreatePrefab("Connector", typeof(Note));
		return Scenes.Create<TranslateSM>("Gameplay Settings", null);
	}

	static void Run(MonoBehaviour host, IEnumerator routine)
	{
		TestGame.RunCoroutine(host, routine, 600, "the chart");
	}

	/// <summary>A chart read for play, as RenderOptions.Start reads it.</summary>
	static IEnumerator Load(TranslateSM reader, string chart)
	{
		yield return reader.StartCoroutine(reader.LoadSong(chart, null, false, false));
		yield return reader.StartCoroutine(reader.WriteNotefield());
	}

	static string Tap(NoteInfo n)
	{
		return n.com.noteType + "/" + n.com.existOnBeat + "/" + n.com.existOnSec + "/" + n.com.appearsInDifficulty;
	}

	[Fact]
	public void ChartGivesTitlesTempoDifficultiesAndNotes()
	{
		TranslateSM reader = Reader();
		Run(reader, Load(reader, "testsong.sm.txt"));

		SongInfo song = Scenes.gameSettings.GetComponent<SongInfo>();
		Assert.True(song.preloaded && song.selectable && song.loaded);
		Assert.Equal(new[] { "Test Song", "TestSong", "The", "(Test Mix)", "Test Artist", "testsong.ogg", "testsong.png" },
			new[] { song.title, song.shortTitle, song.supertitle, song.subtitle, song.artist, song.musicFileName, song.bannerFileName }.Select(s => s.ToString()));
		Assert.Equal(120f, song.bpm);
		Assert.Equal(new float[,] { { 0, 120 }, { 8, 60 } }, song.bpms);
		Assert.Equal(new[] { 2, 5 }, song.diffSelections);
		Assert.Equal(new[] { 10, 20 }, song.diffDisplays);
		Assert.Equal("worldstrobe,FFFFFF,2s", Assert.Single(song.effectList, e => e.Key == 4f).Value);

		// Taps as lane/beat/second/level; the tempo halves at beat 8.
		Assert.Equal(new[] { "0/1/0.5/2", "1/2/1/2", "2/3/1.5/2", "3/3/1.5/5", "4/4/2/5", "2/5.5/2.75/5", "1/6.5/3.25/2",
			"3/7/3.5/5", "2/8/4/2", "4/9/5/5", "0/11/7/2" }, Notefield.noteInfo.Select(Tap));
		Assert.Equal("hey", Notefield.noteInfo[4].com.lyrics);
		Assert.True(Notefield.noteInfo[2].com.multi && Notefield.noteInfo[3].com.mash);
		// One hold in lane 0 from beat 5 to 6: a hold note every quarter beat, joined by connectors.
		Assert.Equal(new[] { "0/5/2.5/2", "0/5.25/2.625/2", "0/5.5/2.75/2", "0/5.75/2.875/2", "0/6/3/2" }, Notefield.holdInfo.Select(Tap));
		Assert.True(Notefield.holdInfo[0].com.firstHold && Notefield.holdInfo[4].com.lastHold);
		Assert.Equal(4, Notefield.connectInfo.Count);
		Assert.All(Notefield.connectInfo, c => Assert.Same(Notefield.holdInfo[0].com, c.com.holdParent));

		// WriteNotefield: counts and difficulty lists for RenderOptions.
		Notefield field = Notefield.instance;
		Assert.Equal(11, field.noteCount);
		Assert.Equal(5, field.holdNoteCount);
		Assert.Equal(new[] { 0, 0, 6, 6, 6, 11, 11, 11, 11, 11 }, field.diffNoteCount);
		Assert.Equal(new[] { 2, 5 }, field.diffSelections);
		Assert.Equal(new[] { 10, 20 }, field.diffDisplay);
		Assert.Equal(1, field.firstNote);
		Assert.Equal(7, field.lastNoteSec);
		Assert.Equal(8f, field.holdNotesPerSecond);
	}

	/// <summary>The song wheel reads each chart's header (preview) and lists only the selectable songs; a chart whose
	/// tempo cannot be read is done (preloaded) but not selectable, and read for play it leaves no notes behind.</summary>
	[Fact]
	public void MalformedChartIsPreloadedButNotSelectable()
	{
		TranslateSM reader = Reader();
		Run(reader, Load(reader, "testsong.sm.txt"));
		Assert.NotEmpty(Notefield.noteInfo);

		foreach (string chart in new[] { "testsong.sm.txt", "malformed.sm.txt" })
		{
			SongInfo item = Scenes.Create<SongInfo>("Song item", null);
			Run(reader, reader.LoadSong(chart, item.transform, true, true));
			Assert.True(item.preloaded);
			Assert.Equal(chart == "testsong.sm.txt", item.selectable);
		}

		Run(reader, Load(reader, "malformed.sm.txt"));
		SongInfo song = Scenes.gameSettings.GetComponent<SongInfo>();
		Assert.Equal("Malformed Song", song.title.ToString());
		Assert.True(song.preloaded);
		Assert.False(song.selectable);
		Assert.Empty(Notefield.noteInfo);
		Assert.Empty(Notefield.holdInfo);
	}
}
