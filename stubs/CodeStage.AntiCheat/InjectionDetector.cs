// Stand-in for CodeStage Anti-Cheat Toolkit's InjectionDetector: no foreign assemblies can be injected into this build, so there is nothing to detect and the callback is never called.
using System;

namespace CodeStage.AntiCheat.Detectors
{
	public static class InjectionDetector
	{
		public static void StartDetection(Action callback)
		{
		}
	}
}
