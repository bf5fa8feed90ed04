// Stand-in for the Unity engine's networking layer (UNET), not the engine itself: the matchmaker's namespace,
// which the generated network code imports; no matchmaking happens here.
namespace UnityEngine.Networking.Match
{
	public class MatchInfo
	{
	}
}
