// Stand-in for the Unity engine (not the engine itself): Caching, the record of bundles that
// WWW.LoadFromCacheOrDownload has fetched, by URL and version.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Caching
	{
		static readonly Dictionary<string, string> s_Versions = new Dictionary<string, string>();

		public static bool ready { get { return true; } }

		public static bool CleanCache()
		{
			s_Versions.Clear();
			return true;
		}

		public static bool ClearCache() { return CleanCache(); }

		public static bool IsVersionCached(string url, Hash128 hash) { return IsCached(url, hash.ToString()); }
		public static bool IsVersionCached(string url, int version) { return IsCached(url, version.ToString()); }

		static bool IsCached(string url, string version)
		{
			string cached;
			return url != null && s_Versions.TryGetValue(url, out cached) && cached == version;
		}

		internal static void Record(string url, string version) { s_Versions[url] = version; }
	}
}
