using System;
using System.IO;
using UnityEngine;
using Xunit;

// The tests share the engine's static state (objects, time, scenes), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: FreshProcess]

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

/// <summary>Before each test the game's static fields go back to the values a new process starts with, as if the
/// game were started anew; the engine's own state is reset by Scenes.Setup.</summary>
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method)]
public sealed class FreshProcessAttribute : Xunit.Sdk.BeforeAfterTestAttribute
{
	static System.Collections.Generic.List<(System.Reflection.FieldInfo field, object value)> s_Start;

	public override void Before(System.Reflection.MethodInfo methodUnderTest)
	{
		if (s_Start == null)
		{
			s_Start = new System.Collections.Generic.List<(System.Reflection.FieldInfo, object)>();
			foreach (Type type in typeof(GlobalVars).Assembly.GetTypes())
			{
				if (type.ContainsGenericParameters)
					continue;
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
				foreach (System.Reflection.FieldInfo field in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
					if (!field.IsLiteral && !field.IsInitOnly)
						s_Start.Add((field, Copy(field.GetValue(null))));
			}
		}
		foreach ((System.Reflection.FieldInfo field, object value) in s_Start)
			field.SetValue(null, Copy(value));
	}

	// Arrays and collections are copied, so what a test puts in them is not there for the next.
	static object Copy(object value)
	{
		if (value is Array array)
			return array.Clone();
		if (value is System.Collections.IEnumerable && !(value is string) && value.GetType().IsGenericType)
			return Activator.CreateInstance(value.GetType(), value);
		return value;
	}
}
