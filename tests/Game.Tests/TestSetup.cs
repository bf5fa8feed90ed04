using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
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

	/// <summary>A new process within a test: the static fields go back to their start, as before each test.</summary>
	public static void NewProcess()
	{
		new FreshProcessAttribute().Before(null);
	}

	/// <summary>Scenes.Setup with a new persistent folder (returned); load a scene next.</summary>
	public static string Setup()
	{
		string folder = NewPersistentFolder();
		Scenes.Setup(folder);
		return folder;
	}

	/// <summary>A new player's start from the startup scene to song select (a first start's choices on the title, if
	/// any, are set before), with the game's StreamingAssets or streamingAssets; returns the persistent folder.</summary>
	public static string StartToSongSelect(string streamingAssets = null)
	{
		string folder = Setup();
		if (streamingAssets != null)
			EngineHost.SetFolders(folder, streamingAssets, null, null);
		EngineHost.LoadScene(HelperConsts.STARTUP_SCENE);
		// Two minutes at 60 frames a second.
		RunUntil(Scenes.SongSelectReady, 2 * 60 * 60, "song select");
		return folder;
	}

	/// <summary>The test data folder data/name, which a test uses as the game's StreamingAssets.</summary>
	public static string Data(string name, [CallerFilePath] string file = "")
	{
		return Path.Combine(Path.GetDirectoryName(file), "data", name);
	}

	/// <summary>Runs frames until condition holds, failing the test if it does not within maxFrames.</summary>
	public static void RunUntil(Func<bool> condition, int maxFrames, string what)
	{
		Assert.True(EngineHost.RunUntil(condition, maxFrames), "gave up waiting for " + what);
	}

	/// <summary>Presses the keys together (held two frames), then waits out the game's tap rate (0.12 s).</summary>
	public static void Tap(params KeyCode[] keys)
	{
		foreach (KeyCode key in keys)
			EngineHost.PressKey(key);
		EngineHost.RunFrames(2);
		foreach (KeyCode key in keys)
			EngineHost.ReleaseKey(key);
		EngineHost.RunFrames(8);
	}

	public static void Tap(KeyCode key, int times)
	{
		for (int i = 0; i < times; i++)
			Tap(key);
	}

	/// <summary>Runs routine as a coroutine of host, and frames until it is done.</summary>
	public static void RunCoroutine(MonoBehaviour host, IEnumerator routine, int maxFrames, string what)
	{
		bool done = false;
		host.StartCoroutine(Then(host, routine, () => done = true));
		RunUntil(() => done, maxFrames, what);
	}

	static IEnumerator Then(MonoBehaviour host, IEnumerator routine, Action done)
	{
		yield return host.StartCoroutine(routine);
		done();
	}
}

/// <summary>
/// The game's web servers, played on this machine: an HttpListener on a free port of 127.0.0.1, with the host names
/// that the game's addresses name pointed at it (WWW.hostOverrides). Each page has its answer: a text, bytes, or null
/// for "404 Not Found". A page is the end of a request's path: its last part ("save.php") or more, from a '/'
/// ("/game/gamedata/Android/Android"). Online (unless told otherwise), the version check and the address check answer,
/// so the game goes online.
/// </summary>
public sealed class TestServer : IDisposable
{
	readonly HttpListener listener = new HttpListener();
	readonly string[] hosts = { "game-server.example", "game-backend.example", "avatars-host.example" };
	readonly Dictionary<string, Func<NameValueCollection, object>> pages = new Dictionary<string, Func<NameValueCollection, object>>();
	readonly List<string> requests = new List<string>();

	public TestServer(bool online = true)
	{
		int port = FreePort();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		foreach (string host in hosts)
			WWW.hostOverrides[host] = "http://127.0.0.1:" + port;
		if (online)
			Online();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	/// <summary>A port of 127.0.0.1 that nothing listens on.</summary>
	public static int FreePort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	/// <summary>The version check (this version) and the address check answer from now on.</summary>
	public void Online()
	{
		On("check_latest_version.php", q => "1.0.0");
		On("checkip.php", q => "127.0.0.1");
	}

	public void On(string page, Func<NameValueCollection, object> answer)
	{
		lock (pages)
			pages[page] = answer;
	}

	static bool IsPage(string path, string page)
	{
		return path.EndsWith(page.StartsWith("/") ? page : "/" + page);
	}

	/// <summary>The requests made so far (of page, if given): each one's path and query, un-escaped, in order.</summary>
	public List<string> Requests(string page = null)
	{
		lock (requests)
			return requests.FindAll(r => page == null || IsPage(r.Split('?')[0], page));
	}

	void Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try { context = listener.GetContext(); }
			catch (Exception) { return; }
			string path = context.Request.Url.AbsolutePath;
			lock (requests)
				requests.Add(Uri.UnescapeDataString(context.Request.Url.PathAndQuery));
			Func<NameValueCollection, object> answer = null;
			object reply = null;
			lock (pages)
				foreach (KeyValuePair<string, Func<NameValueCollection, object>> page in pages)
					if (IsPage(path, page.Key))
						answer = page.Value;
			try { reply = answer == null ? null : answer(context.Request.QueryString); }
			catch (Exception) { }
			byte[] body = reply as byte[] ?? Encoding.UTF8.GetBytes(reply as string ?? "");
			if (reply == null)
				context.Response.StatusCode = 404;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
	}

	public void Dispose()
	{
		foreach (string host in hosts)
			WWW.hostOverrides.Remove(host);
		listener.Close();
	}
}

/// <summary>Before each test the static fields of the game and of the stand-ins go back to the values a new process
/// starts with, as if the game were started anew; the stand-in engine's core is reset by Scenes.Setup.</summary>
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method)]
public sealed class FreshProcessAttribute : Xunit.Sdk.BeforeAfterTestAttribute
{
	static System.Collections.Generic.List<(System.Reflection.FieldInfo field, object value)> s_Start;

	public override void Before(System.Reflection.MethodInfo methodUnderTest)
	{
		if (s_Start == null)
		{
			s_Start = new System.Collections.Generic.List<(System.Reflection.FieldInfo, object)>();
			foreach (System.Reflection.Assembly assembly in new[] { typeof(GlobalVars).Assembly, typeof(EngineHost).Assembly })
				foreach (Type type in assembly.GetTypes())
				{
					if (type.ContainsGenericParameters || type.Namespace == "UnityEngine")
						continue;
					System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
					foreach (System.Reflection.FieldInfo field in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
						if (!field.IsLiteral && (!field.IsInitOnly || IsCollection(field.GetValue(null))))
							s_Start.Add((field, Copy(field.GetValue(null))));
				}
		}
		foreach ((System.Reflection.FieldInfo field, object value) in s_Start)
			if (field.IsInitOnly)
				Refill(field.GetValue(null), value);
			else
				field.SetValue(null, Copy(value));
	}

	static bool IsCollection(object value)
	{
		return value is System.Collections.IEnumerable && !(value is string) && !(value is Array) && value.GetType().IsGenericType;
	}

	// Arrays and collections are copied, so what a test puts in them is not there for the next.
	static object Copy(object value)
	{
		if (value is Array array)
			return array.Clone();
		if (IsCollection(value))
			return Activator.CreateInstance(value.GetType(), value);
		return value;
	}

	// A collection that a read-only field holds is emptied and given its first contents again.
	static void Refill(object collection, object start)
	{
		collection.GetType().GetMethod("Clear").Invoke(collection, null);
		if (collection is System.Collections.IDictionary dictionary)
			foreach (System.Collections.DictionaryEntry entry in (System.Collections.IDictionary)start)
				dictionary.Add(entry.Key, entry.Value);
		else
			foreach (object item in (System.Collections.IEnumerable)start)
				collection.GetType().GetMethod("Add").Invoke(collection, new[] { item });
	}
}
