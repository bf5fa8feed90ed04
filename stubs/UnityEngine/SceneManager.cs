// Stand-in for the Unity engine (not the engine itself): SceneManager; a load ends the current scene's objects and hands
// the build index to what the host registered (EngineHost.sceneCreator).
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		readonly int m_Handle;

		internal Scene(int handle) { m_Handle = handle; }

		public int buildIndex { get { return m_Handle; } }
	}

	public static class SceneManager
	{
		public static int sceneCountInBuildSettings { get { return EngineHost.sceneNames.Length; } }

		public static Scene GetActiveScene() { return new Scene(Engine.ActiveSceneHandle); }

		/// <summary>As in Unity, the load happens at the end of the current frame (several requests run in order).</summary>
		public static void LoadScene(int sceneBuildIndex) { Engine.QueueSceneLoad(sceneBuildIndex); }
	}
}
