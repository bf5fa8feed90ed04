// Stand-in for the Unity engine (not the engine itself): the host side (not Unity API) that plays the engine's part:
// reset, scene creation, running frames, input state, folders and log echo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class EngineHost
	{
		/// <summary>Seconds per frame (unscaled) unless Time.captureFramerate is set.</summary>
		public static float frameStep = 1f / 60f;

		/// <summary>Called with the build index on each scene load to create that scene's objects (CreateObject...).
		/// Awake/OnEnable of what it creates run after it returns, then OnLevelWasLoaded on every active script.</summary>
		public static Action<int> sceneCreator;

		/// <summary>Scene names by build index (sceneCountInBuildSettings).</summary>
		public static string[] sceneNames = new string[0];

		/// <summary>Write Debug.Log* to the console (off by default so tests stay quiet).</summary>
		public static bool logEcho;

		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static string deviceModel = "stand-in device";

		/// <summary>Every address given to Application.OpenURL, in order.</summary>
		public static readonly List<string> openedURLs = new List<string>();

		/// <summary>Set by Application.Quit; the frame loop then sends OnApplicationQuit and stops.</summary>
		public static bool quitRequested;

		static string s_Persistent, s_Streaming, s_Data, s_Cache;

		public static string persistentDataPath { get { return Ensure(s_Persistent ?? DefaultFolder("persistent")); } }
		public static string streamingAssetsPath { get { return s_Streaming ?? DefaultFolder("StreamingAssets"); } }
		public static string dataPath { get { return s_Data ?? DefaultFolder("Data"); } }
		public static string temporaryCachePath { get { return Ensure(s_Cache ?? DefaultFolder("cache")); } }

		static string DefaultFolder(string name) { return Path.Combine(Path.GetTempPath(), "engine-standin-" + Environment.ProcessId, name); }

		static string Ensure(string path) { Directory.CreateDirectory(path); return path; }

		/// <summary>Sets the Application folders; a null argument keeps the default.</summary>
		public static void SetFolders(string persistentDataPath, string streamingAssetsPath, string dataPath, string temporaryCachePath)
		{
			s_Persistent = persistentDataPath;
			s_Streaming = streamingAssetsPath;
			s_Data = dataPath;
			s_Cache = temporaryCachePath;
		}

		/// <summary>Ends every object silently (no callbacks) and puts time, input, scenes, settings and log handlers back to their start.</summary>
		public static void Reset()
		{
			Engine.Reset();
			Time.Reset();
			Input.Reset();
			Screen.Reset();
			Application.ClearLogHandlers();
			Application.targetFrameRate = -1;
			openedURLs.Clear();
			quitRequested = false;
			sceneCreator = null;
			sceneNames = new string[0];
			frameStep = 1f / 60f;
			platform = RuntimePlatform.LinuxPlayer;
			systemLanguage = SystemLanguage.English;
			deviceModel = "stand-in device";
			SetFolders(null, null, null, null);
		}

		// ---- scenes and objects ----

		/// <summary>Loads scene index now (SceneManager.LoadScene waits for the end of the frame).</summary>
		public static void LoadScene(int index) { Engine.LoadSceneNow(index); }

		/// <summary>A scene object with these components; their empty engine-typed serialized fields get blank objects.
		/// Awake/OnEnable run when it is complete (or when the enclosing scene creation ends).</summary>
		public static GameObject CreateObject(string name, params Type[] components)
		{
			Engine.Suspend();
			try { return Make(name, false, components); }
			finally { Engine.Resume(); }
		}

		/// <summary>A prefab: not in any scene, never awake, not found by Find; Instantiate makes live copies of it.</summary>
		public static GameObject CreatePrefab(string name, params Type[] components)
		{
			Engine.Suspend();
			try { return Make(name, true, components); }
			finally { Engine.Resume(); }
		}

		static GameObject Make(string name, bool asset, Type[] components)
		{
			GameObject go = new GameObject(name);
			go.m_Asset = asset;
			foreach (Type t in components) go.AddComponent(t);
			foreach (Component c in go.m_Components.ToArray()) FillSerializedFields(c);
			return go;
		}

		/// <summary>Gives each serialized field (public or [SerializeField], instance) of the game's own classes in c's type
		/// whose type is an engine Object type of the stand-in and that is still null a blank object, as a scene would:
		/// GameObject/Transform/component fields get a new child GameObject (named after the field) with that component,
		/// other engine objects (Material, Texture2D, AudioClip...) a new empty one. Arrays and the game's own types are left.</summary>
		public static void FillSerializedFields(Component c)
		{
			for (Type t = c.GetType(); t != null && t.Assembly != Engine.StubsAssembly; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(HideInInspector), true)) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
					Type ft = f.FieldType;
					if (!typeof(Object).IsAssignableFrom(ft) || ft.Assembly != Engine.StubsAssembly || ft.IsAbstract || ft.IsGenericType) continue;
					if (ft == typeof(Object) || ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour)) continue;
					if ((Object)f.GetValue(c)) continue;
					Object blank = MakeBlank(ft, f.Name, c.transform);
					if (blank is not null) f.SetValue(c, blank);
				}
			}
		}

		static Object MakeBlank(Type type, string name, Transform parent)
		{
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = new GameObject(name);
				if (parent is RectTransform || type == typeof(RectTransform)) go.EnsureRectTransform();
				go.m_Transform.SetParent(parent, false);
				if (type == typeof(GameObject)) return go;
				if (typeof(Transform).IsAssignableFrom(type)) return go.m_Transform;
				return go.AddComponent(type);
			}
			Object o;
			if (type == typeof(Material))
				o = new Material((Shader)null);
			else if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				o = (Object)Activator.CreateInstance(type, true);
			else
			{
				o = (Object)RuntimeHelpers.GetUninitializedObject(type);
				o.InitObject();
			}
			o.m_Name = name;
			return o;
		}

		// ---- the frame loop ----

		/// <summary>Runs one frame: Start (pending), FixedUpdate steps, Update, Invoke, coroutines, LateUpdate, end-of-frame
		/// coroutines, destroys, scene loads. Returns false once Application.Quit was called.</summary>
		public static bool RunFrame()
		{
			Engine.Frame();
			return !quitRequested;
		}

		/// <summary>Runs up to n frames (fewer if the game quits); returns the number run.</summary>
		public static int RunFrames(int n)
		{
			int i = 0;
			while (i < n && !quitRequested) { Engine.Frame(); i++; }
			return i;
		}

		/// <summary>Runs frames until condition holds (checked before each frame) or maxFrames ran; returns whether it holds.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames && !quitRequested; i++)
			{
				if (condition()) return true;
				Engine.Frame();
			}
			return condition();
		}

		/// <summary>Sends OnApplicationPause(paused) and OnApplicationFocus(!paused) to every active script.</summary>
		public static void SetApplicationPaused(bool paused)
		{
			Engine.SendToAll("OnApplicationPause", paused, typeof(bool));
			Engine.SendToAll("OnApplicationFocus", !paused, typeof(bool));
		}

		// ---- input (what is pressed/released now is Down/Up during the next frame) ----

		public static void PressKey(KeyCode key) { if (Input.s_Held.Add(key)) Input.s_PendingDown.Add(key); }

		public static void ReleaseKey(KeyCode key) { Input.s_Held.Remove(key); }

		public static void SetAxis(string axisName, float value) { Input.s_Axes[axisName] = value; }
	}
}
