// Stands in for the Unity engine: scene loading. A scene completes on the next frame and the host builds it (Engine.scene_loader).
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; }

		internal Scene(string name) { this.name = name; }

		public GameObject[] GetRootGameObjects()
		{
			string scene_name = name;
			return Engine.objects.FindAll(go => go.transform.parent == null && go.scene_name == scene_name).ToArray();
		}
	}

	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		// Single mode first destroys every root object not kept by DontDestroyOnLoad.
		public static AsyncOperation LoadSceneAsync(string scene_name, LoadSceneMode mode = LoadSceneMode.Single) { return Engine.LoadScene(scene_name, mode == LoadSceneMode.Additive); }

		// Destroys the scene's root objects.
		public static AsyncOperation UnloadSceneAsync(string scene_name) { return Engine.UnloadScene(scene_name); }
	}
}
