// Stand-in for the Unity engine (not the engine itself): SceneManager; a load ends the current scene's objects and hands
// the build index to what the host registered (EngineHost.sceneCreator).
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		readonly int m_Handle;

		internal Scene(int handle) { m_Handle = handle; }

		public int handle { get { return m_Handle; } }

		public int buildIndex { get { return m_Handle; } }

		public string name { get { return EngineHost.SceneName(m_Handle); } }

		public string path { get { return "Assets/" + name + ".unity"; } }

		public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }

		public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }

		public override bool Equals(object other) { return other is Scene s && s.m_Handle == m_Handle; }

		public override int GetHashCode() { return m_Handle; }
	}

	public static class SceneManager
	{
		public static int sceneCountInBuildSettings { get { return EngineHost.sceneNames.Length; } }

		public static Scene GetActiveScene() { return new Scene(Engine.ActiveSceneHandle); }

		/// <summary>As in Unity, the load happens at the end of the current frame (several requests run in order).</summary>
		public static void LoadScene(int sceneBuildIndex) { Engine.QueueSceneLoad(sceneBuildIndex, null); }

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Engine.QueueSceneLoad(sceneBuildIndex, null); }

		public static void LoadScene(string sceneName) { Engine.QueueSceneLoad(EngineHost.SceneIndex(sceneName), null); }

		public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadScene(sceneName); }

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
		{
			AsyncOperation op = new AsyncOperation();
			Engine.QueueSceneLoad(sceneBuildIndex, op);
			return op;
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(sceneBuildIndex); }

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(EngineHost.SceneIndex(sceneName)); }

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return LoadSceneAsync(sceneName); }
	}
}
