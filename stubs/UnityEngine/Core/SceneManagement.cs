// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are named sets of root objects that the host builds when a scene loads.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	internal sealed class SceneData
	{
		internal readonly string name;
		internal readonly int handle;
		internal readonly List<GameObject> roots = new List<GameObject>();
		internal bool isLoaded;

		internal SceneData(string name, int handle)
		{
			this.name = name;
			this.handle = handle;
			isLoaded = true;
		}
	}

	public struct Scene
	{
		readonly SceneData data;

		internal Scene(SceneData data)
		{
			this.data = data;
		}

		public string name
		{
			get { return data == null ? null : data.name; }
		}

		public int handle
		{
			get { return data == null ? 0 : data.handle; }
		}

		public bool isLoaded
		{
			get { return data != null && data.isLoaded; }
		}

		public int rootCount
		{
			get { return data == null ? 0 : data.roots.Count(go => !go.destroyed); }
		}

		public bool IsValid()
		{
			return data != null;
		}

		public GameObject[] GetRootGameObjects()
		{
			// An invalid scene gives an empty array here, where Unity throws an ArgumentException.
			return data == null ? new GameObject[0] : data.roots.Where(go => !go.destroyed).ToArray();
		}

		public void GetRootGameObjects(List<GameObject> rootGameObjects)
		{
			rootGameObjects.Clear();
			rootGameObjects.AddRange(GetRootGameObjects());
		}

		public static bool operator ==(Scene a, Scene b)
		{
			return a.data == b.data;
		}

		public static bool operator !=(Scene a, Scene b)
		{
			return a.data != b.data;
		}

		public override bool Equals(object other)
		{
			return other is Scene && this == (Scene)other;
		}

		public override int GetHashCode()
		{
			return handle;
		}
	}

	public static class SceneManager
	{
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static int sceneCount
		{
			get { return StandInEngine.LoadedScenes.Count; }
		}

		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			StandInEngine.QueueSceneLoad(sceneName, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			return LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			return StandInEngine.QueueSceneLoad(sceneName, mode);
		}

		public static bool UnloadScene(string sceneName)
		{
			SceneData scene = StandInEngine.LoadedScenes.FirstOrDefault(s => s.name == sceneName);
			if (scene == null)
				return false;
			// This stub unloads even the only loaded scene, which leaves no active scene; Unity
			// refuses to unload the last loaded scene.
			StandInEngine.UnloadSceneNow(scene);
			return true;
		}

		public static Scene GetActiveScene()
		{
			return new Scene(StandInEngine.ActiveScene);
		}

		public static bool SetActiveScene(Scene scene)
		{
			SceneData data = StandInEngine.LoadedScenes.FirstOrDefault(s => new Scene(s) == scene);
			if (data == null)
				return false;
			StandInEngine.ActiveScene = data;
			return true;
		}

		public static Scene GetSceneAt(int index)
		{
			return new Scene(StandInEngine.LoadedScenes[index]);
		}

		public static Scene GetSceneByName(string name)
		{
			return new Scene(StandInEngine.LoadedScenes.FirstOrDefault(s => s.name == name));
		}

		internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			UnityAction<Scene, LoadSceneMode> handler = sceneLoaded;
			if (handler != null)
				handler(scene, mode);
		}
	}
}
