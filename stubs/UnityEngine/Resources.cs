// Stand-in for the Unity engine (not the engine itself): Resources. The game's Resources folder is not here:
// Load gives what the host registered under the path in Resources.assets, or else a blank placeholder of the
// requested type (the untyped form's placeholder is a texture: the game's Resources hold images).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Resources
	{
		/// <summary>Host-side setting: assets by path (as passed to Load, without extension).</summary>
		public static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		static readonly Dictionary<string, Object> s_Placeholders = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		public static Object Load(string path)
		{
			Object asset;
			return assets.TryGetValue(path, out asset) ? asset : Load(path, typeof(Texture2D));
		}
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset;
			if (assets.TryGetValue(path, out asset) && systemTypeInstance.IsInstanceOfType(asset)) return asset;
			string key = systemTypeInstance.FullName + ":" + path;
			Object placeholder;
			if (s_Placeholders.TryGetValue(key, out placeholder)) return placeholder;
			placeholder = systemTypeInstance == typeof(Texture2D) ? new Texture2D(2, 2) : (Object)Activator.CreateInstance(systemTypeInstance, true);
			placeholder.name = path.Substring(path.LastIndexOf('/') + 1);
			s_Placeholders[key] = placeholder;
			return placeholder;
		}

		// All the registered assets of type T at the path or under it; none when nothing was registered.
		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> found = new List<T>();
			foreach (KeyValuePair<string, Object> entry in assets)
			{
				if (entry.Value is T && (string.Equals(entry.Key, path, StringComparison.OrdinalIgnoreCase)
					|| entry.Key.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)))
					found.Add((T)entry.Value);
			}
			return found.ToArray();
		}

		public static void UnloadAsset(Object assetToUnload) { }

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}
}
