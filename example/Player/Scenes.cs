using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// What the engine reads from the game's scene files, which are not part of this code: the objects of each
/// scene (the game's own MonoBehaviours on GameObjects, with the values, arrays and prefabs that the game's
/// code reads), made when the game loads a scene. The objects that live across scenes sit on one root, made
/// with the first scene built after the title (the title loads scene 5, "options", on both of its ways on);
/// UTF on it keeps it with DontDestroyOnLoad.
/// Scene numbers are those of HelperConsts. Each scene has its own file (Scenes.Title.cs, ...).
/// </summary>
public static partial class Scenes
{
	/// <summary>The scenes' names, by build index.</summary>
	public static readonly string[] names = new string[] { "title", "startup", "songselect", "gameplay", "service", "transition", "calibration", "arcadelogin" };

	/// <summary>The game's StreamingAssets folder: the one beside this program.</summary>
	public static string StreamingAssetsFolder
	{
		get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
	}

	/// <summary>Puts the engine back to its start with the game's folders and scenes; load scene 0 next.</summary>
	public static void Setup(string persistentDataPath)
	{
		EngineHost.Reset();
		EngineHost.SetFolders(persistentDataPath, StreamingAssetsFolder, null, null);
		EngineHost.sceneNames = names;
		EngineHost.sceneCreator = Build;
	}

	/// <summary>Makes the objects of scene index (and, the first time after the title, the root that lives across scenes).</summary>
	public static void Build(int index)
	{
		if (!root && index != HelperConsts.TITLE_SCENE)
			BuildRoot();
		switch (index)
		{
			case HelperConsts.TITLE_SCENE: BuildTitle(); break;
			case HelperConsts.STARTUP_SCENE: BuildStartup(); break;
			case HelperConsts.SELECT_SCENE: BuildSongSelect(); break;
			case HelperConsts.GAMEPLAY_SCENE: BuildGameplay(); break;
			case HelperConsts.SERVICE_SCENE: BuildService(); break;
			case HelperConsts.TRANSITION_SCENE: break; // the transition (options) scene holds only the root, made above
			case HelperConsts.CALIBRATION_SCENE: BuildCalibration(); break;
			case HelperConsts.ARCADE_LOGIN_SCENE: BuildArcadeLogin(); break;
		}
	}

	// ---- helpers for building scenes ----

	/// <summary>
	/// A scene object under parent (null: at the scene's top) with these components, as the scene file gives it:
	/// its empty engine-typed fields get blank objects (EngineHost.CreateObject), and its serialized arrays,
	/// lists and strings that nothing set are empty rather than null, as the engine reads a scene.
	/// Call it while a scene is built (in Build), so that Awake waits for the values set after it.
	/// </summary>
	public static GameObject Create(string name, Transform parent, params Type[] components)
	{
		GameObject go = EngineHost.CreateObject(name, components);
		if (parent)
			go.transform.SetParent(parent, false);
		foreach (Component c in go.GetComponents(typeof(Component)))
			Serialized(c);
		return go;
	}

	public static T Create<T>(string name, Transform parent) where T : Component
	{
		return Create(name, parent, typeof(T)).GetComponent<T>();
	}

	/// <summary>A UI object (with a RectTransform) under parent.</summary>
	public static T CreateUI<T>(string name, Transform parent) where T : Component
	{
		return Create(name, parent, typeof(RectTransform), typeof(T)).GetComponent<T>();
	}

	/// <summary>A button under parent that calls onClick when pressed.</summary>
	public static Button CreateButton(string name, Transform parent, UnityAction onClick)
	{
		Button button = Create(name, parent, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
		button.onClick.AddListener(onClick);
		return button;
	}

	/// <summary>Sets a serialized private field, as the scene file does.</summary>
	public static void SetField(object target, string field, object value)
	{
		Field(target, field).SetValue(target, value);
	}

	/// <summary>A serialized private field's value.</summary>
	public static T GetField<T>(object target, string field)
	{
		return (T)Field(target, field).GetValue(target);
	}

	static FieldInfo Field(object target, string field)
	{
		return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
	}

	/// <summary>count objects under parent with component T, named name0, name1...: a scene's array of parts.</summary>
	public static T[] Parts<T>(string name, Transform parent, int count) where T : Component
	{
		T[] parts = new T[count];
		for (int i = 0; i < count; i++)
			parts[i] = Create(name + i, parent, parent is RectTransform ? new Type[] { typeof(RectTransform), typeof(T) } : new Type[] { typeof(T) }).GetComponent<T>();
		return parts;
	}

	/// <summary>count GameObjects under parent named name0, name1...</summary>
	public static GameObject[] Parts(string name, Transform parent, int count)
	{
		GameObject[] parts = new GameObject[count];
		for (int i = 0; i < count; i++)
			parts[i] = Create(name + i, parent, parent is RectTransform ? new Type[] { typeof(RectTransform) } : new Type[0]);
		return parts;
	}

	/// <summary>A prefab (not in the scene; Instantiate copies it) with these components, its serialized fields as the
	/// scene gives them.</summary>
	static GameObject Prefab(string name, params Type[] components)
	{
		GameObject go = EngineHost.CreatePrefab(name, components);
		foreach (Component c in go.GetComponents(typeof(Component)))
			Serialized(c);
		return go;
	}

	/// <summary>count prefabs named name0, name1..., with these components.</summary>
	public static GameObject[] Prefabs(string name, int count, params Type[] components)
	{
		GameObject[] prefabs = new GameObject[count];
		for (int i = 0; i < count; i++)
			prefabs[i] = Prefab(name + i, components);
		return prefabs;
	}

	/// <summary>count blank assets (materials, textures, sprites, clips, fonts), named name0, name1...</summary>
	public static T[] Blanks<T>(string name, int count) where T : UnityEngine.Object
	{
		T[] blanks = new T[count];
		for (int i = 0; i < count; i++)
		{
			T blank;
			if (typeof(T) == typeof(Material))
				blank = (T)(UnityEngine.Object)new Material((Shader)null);
			else if (typeof(T) == typeof(Texture2D))
				blank = (T)(UnityEngine.Object)new Texture2D(4, 4);
			else if (typeof(T) == typeof(Sprite))
				blank = (T)(UnityEngine.Object)Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
			else
				blank = (T)Activator.CreateInstance(typeof(T), true);
			blank.name = name + i;
			blanks[i] = blank;
		}
		return blanks;
	}

	// The engine reads a scene's serialized arrays, lists and strings as empty when the scene gives them no value.
	static void Serialized(Component c)
	{
		for (Type t = c.GetType(); t != null && t.Assembly != typeof(UnityEngine.Object).Assembly; t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.GetValue(c) != null) continue;
				if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
				Type ft = f.FieldType;
				if (ft == typeof(string))
					f.SetValue(c, "");
				else if (ft.IsArray && ft.GetArrayRank() == 1)
					f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
					f.SetValue(c, Activator.CreateInstance(ft));
			}
		}
	}
}
