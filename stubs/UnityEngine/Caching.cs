// Stand-in for the Unity engine (not the engine itself): Caching, the record of bundles that
// WWW.LoadFromCacheOrDownload has fetched, by URL and version.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Caching
	{
		static readonly Dictionary<string, Hash128> s_Versions = new Dictionary<string, Hash128>();

		public static bool ready { get { return true; } }

		public static bool CleanCache()
		{
			s_Versions.Clear();
			return true;
		}

		public static bool IsVersionCached(string url, Hash128 hash)
		{
			Hash128 cached;
			return url != null && s_Versions.TryGetValue(url, out cached) && cached == hash;
		}

		internal static void Record(string url, Hash128 hash) { s_Versions[url] = hash; }
	}
}
