using System;
using System.IO;
using UnityEngine;
using Xunit;

// The tests share the engine's static state (objects, time, scenes), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Shared set-up: the game's scenes as example/Player sets them up, with a persistent folder of the test's own.</summary>
public static class TestGame
{
	static readonly string s_Folders = Path.Combine(AppContext.BaseDirectory, "persistent");

	// The folders of an earlier run are cleared once, before the first test makes its own.
	static TestGame()
	{
		if (Directory.Exists(s_Folders))
			Directory.Delete(s_Folders, true);
	}

	/// <summary>A new, empty persistent folder (a new player) under the test output.</summary>
	public static string NewPersistentFolder()
	{
		string folder = Path.Combine(s_Folders, Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	/// <summary>Scenes.Setup with a new persistent folder (returned); load a scene next.</summary>
	public static string Setup()
	{
		string folder = NewPersistentFolder();
		Scenes.Setup(folder);
		return folder;
	}

	/// <summary>Runs frames until condition holds, failing the test if it does not within maxFrames.</summary>
	public static void RunUntil(Func<bool> condition, int maxFrames, string what)
	{
		Assert.True(EngineHost.RunUntil(condition, maxFrames), "gave up waiting for " + what);
	}
}
