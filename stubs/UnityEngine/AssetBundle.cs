// Stand-in for the Unity engine (not the engine itself): AssetBundle, AssetBundleRequest and AssetBundleManifest.
// A bundle is a folder, or a zip archive, whose files are its assets, named by their file names:
// .txt/.json/.xml/.bytes/.csv/.html/.htm/.yaml and unknown kinds are TextAssets, .png/.jpg/.jpeg/.tga/.bmp/.gif/.psd
// are Texture2Ds, .wav/.ogg/.mp3/.aif/.aiff are AudioClips, and a file named AssetBundleManifest (any extension)
// is the AssetBundleManifest: one "bundleName: hash" line per bundle (the hash as Hash128.Parse reads it).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		// Asset path (relative, with '/' separators) to its file's bytes, read when first loaded.
		readonly Dictionary<string, Func<byte[]>> m_Files = new Dictionary<string, Func<byte[]>>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		AssetBundle() { }

		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			try
			{
				AssetBundle bundle = new AssetBundle();
				using (ZipArchive zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
				{
					foreach (ZipArchiveEntry entry in zip.Entries)
					{
						if (entry.FullName.EndsWith("/")) continue;
						MemoryStream content = new MemoryStream();
						using (Stream s = entry.Open()) s.CopyTo(content);
						byte[] bytes = content.ToArray();
						bundle.m_Files[entry.FullName.Replace('\\', '/')] = () => bytes;
					}
				}
				return bundle;
			}
			catch (InvalidDataException)
			{
				Debug.LogError("Failed to decompress data for the AssetBundle");
				return null;
			}
		}

		internal static AssetBundle FromFolder(string folder)
		{
			AssetBundle bundle = new AssetBundle();
			bundle.name = Path.GetFileName(folder.TrimEnd('/', '\\'));
			foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
			{
				string path = file;
				bundle.m_Files[Path.GetRelativePath(folder, file).Replace('\\', '/')] = () => File.ReadAllBytes(path);
			}
			return bundle;
		}

		// The asset path for a name: the path itself, the file name, or the file name without its extension.
		string Find(string name)
		{
			if (name == null) return null;
			if (m_Files.ContainsKey(name)) return name;
			foreach (string path in m_Files.Keys)
			{
				string file = Path.GetFileName(path);
				if (string.Equals(file, name, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase))
					return path;
			}
			return null;
		}

		public bool Contains(string name) { return Find(name) != null; }

		public string[] GetAllAssetNames()
		{
			List<string> names = new List<string>();
			foreach (string path in m_Files.Keys) names.Add(path.ToLowerInvariant());
			return names.ToArray();
		}

		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
		public Object LoadAsset(string name, Type type)
		{
			string path = Find(name);
			if (path == null) return null;
			Object asset;
			if (!m_Loaded.TryGetValue(path, out asset))
			{
				asset = Read(path, m_Files[path]());
				m_Loaded[path] = asset;
			}
			return type.IsInstanceOfType(asset) ? asset : null;
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest(LoadAsset(name, type)); }

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (Object asset in m_Loaded.Values) DestroyImmediate(asset, true);
			m_Loaded.Clear();
			m_Files.Clear();
		}

		internal static Object Read(string path, byte[] bytes)
		{
			string file = Path.GetFileName(path);
			string assetName = Path.GetFileNameWithoutExtension(file);
			Object asset;
			if (string.Equals(assetName, "AssetBundleManifest", StringComparison.OrdinalIgnoreCase))
			{
				asset = new AssetBundleManifest(TextAsset.Decode(bytes));
			}
			else
			{
				switch (Path.GetExtension(file).ToLowerInvariant())
				{
					case ".png":
					case ".jpg":
					case ".jpeg":
					case ".tga":
					case ".bmp":
					case ".gif":
					case ".psd":
						Texture2D texture = new Texture2D(2, 2);
						texture.LoadImage(bytes);
						asset = texture;
						break;
					case ".wav":
					case ".ogg":
					case ".mp3":
					case ".aif":
					case ".aiff":
						asset = AudioClip.FromFile(assetName, bytes);
						break;
					default:
						asset = new TextAsset(bytes);
						break;
				}
			}
			asset.name = assetName;
			return asset;
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		readonly Object m_Asset;

		internal AssetBundleRequest(Object asset)
		{
			m_Asset = asset;
		}

		public Object asset { get { return m_Asset; } }
	}

	public class AssetBundleManifest : Object
	{
		readonly Dictionary<string, Hash128> m_Hashes = new Dictionary<string, Hash128>();

		internal AssetBundleManifest(string text)
		{
			foreach (string line in text.Split('\n'))
			{
				int colon = line.IndexOf(':');
				if (colon <= 0) continue;
				string bundle = line.Substring(0, colon).Trim();
				m_Hashes[bundle] = Hash128.Parse(line.Substring(colon + 1).Trim());
			}
		}

		public Hash128 GetAssetBundleHash(string assetBundleName)
		{
			Hash128 hash;
			return m_Hashes.TryGetValue(assetBundleName, out hash) ? hash : new Hash128();
		}
	}
}
