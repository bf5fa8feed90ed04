// Stand-in for the Unity engine (not the engine itself): UnityEngine.Random, a seedable xorshift128 generator.
// Each run starts from another seed, as the engine's does; InitState sets a fixed one.
namespace UnityEngine
{
	public static class Random
	{
		static uint s0, s1, s2, s3;

		static Random() { InitState((int)System.DateTime.Now.Ticks); }

		public static void InitState(int seed)
		{
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1;
			s1 = s2;
			s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		// A float in [0, 1], both ends included, as Unity's.
		public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

		// The float form includes both ends.
		public static float Range(float min, float max) { return min + (max - min) * value; }

		// The int form excludes max (and includes it when max < min, as Unity's).
		public static int Range(int min, int max)
		{
			if (min < max) return (int)(min + Next() % (uint)((long)max - min));
			if (min > max) return (int)(min - Next() % (uint)((long)min - max));
			return min;
		}
	}
}
