// Stand-in for UnityEngine.SceneManagement: scene loading by name through the host's scene table.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1,
	}

	public struct Scene
	{
		internal string m_Name;
		public string name { get { return m_Name; } }
		/// <summary>
		/// This is the same test as IsValid here; in Unity a valid scene can still be loading and
		/// report false.
		/// </summary>
		public bool isLoaded { get { return m_Name != null; } }
		public bool IsValid() { return m_Name != null; }
	}

	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { EngineHost.RequestScene(sceneName, mode == LoadSceneMode.Additive); }
		public static void LoadScene(int sceneBuildIndex) { EngineHost.RequestScene(EngineHost.SceneName(sceneBuildIndex), false); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return EngineHost.RequestScene(sceneName, mode == LoadSceneMode.Additive); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return EngineHost.RequestScene(EngineHost.SceneName(sceneBuildIndex), false); }
	}
}
