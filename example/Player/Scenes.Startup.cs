using UnityEngine;

/// <summary>
/// Scene 1, startup: Startup on a GameObject named "Startup" (Communications finds it by that name), with the
/// loading log among its startup messages.
/// </summary>
public static partial class Scenes
{
	public static Startup startup;

	static void BuildStartup()
	{
		startup = CreateUI<Startup>("Startup", null);
		startup.gameObject.AddComponent<Canvas>();
		startup.loadingLog.transform.SetParent(startup.startupMessages.transform, false);
		startup.streamingAssetsPath = Application.streamingAssetsPath;
	}
}
