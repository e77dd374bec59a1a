// Stand-in for the Unity engine's SceneManager: a scene is a name; loading one destroys what is not kept with
// DontDestroyOnLoad. A scene holds no objects unless the start or a test puts them there (sceneLoaded tells when).
using System;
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

	public struct Scene
	{
		readonly string sceneName;

		internal Scene(string name)
		{
			sceneName = name;
		}

		public string name
		{
			get { return sceneName; }
		}

		public bool isLoaded
		{
			get { return SceneManager.IsLoaded(sceneName); }
		}

		public int buildIndex
		{
			get { return -1; }
		}

		public bool IsValid()
		{
			return sceneName != null;
		}

		public GameObject[] GetRootGameObjects()
		{
			string n = sceneName;
			return GameObject.sceneObjects.Where(g => g && g.transform.parent == null && g.scene.name == n).ToArray();
		}

		public static bool operator ==(Scene a, Scene b)
		{
			return a.sceneName == b.sceneName;
		}

		public static bool operator !=(Scene a, Scene b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Scene s && s == this;
		}

		public override int GetHashCode()
		{
			return sceneName == null ? 0 : sceneName.GetHashCode();
		}
	}

	public static class SceneManager
	{
		static string activeScene = "Preloader";
		static readonly List<string> loaded = new List<string> { "Preloader" };
		static readonly List<KeyValuePair<string, LoadSceneMode>> pending = new List<KeyValuePair<string, LoadSceneMode>>();

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene()
		{
			return new Scene(activeScene);
		}

		internal static bool IsLoaded(string name)
		{
			return loaded.Contains(name);
		}

		/// <summary>Loads the scene at the start of the next frame, as Unity does.</summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			pending.Add(new KeyValuePair<string, LoadSceneMode>(sceneName, mode));
		}

		internal static void ProcessPendingLoads()
		{
			while (pending.Count > 0)
			{
				KeyValuePair<string, LoadSceneMode> load = pending[0];
				pending.RemoveAt(0);
				if (load.Value == LoadSceneMode.Single)
				{
					foreach (GameObject go in GameObject.sceneObjects.ToArray())
					{
						if (go && go.transform.parent == null && !go.keptOnLoad)
						{
							go.DestroyNow();
						}
					}
					loaded.Clear();
					activeScene = load.Key;
					Time.timeSinceLevelLoad = 0f;
				}
				if (!loaded.Contains(load.Key))
				{
					loaded.Add(load.Key);
				}
				sceneLoaded?.Invoke(new Scene(load.Key), load.Value);
			}
		}

		internal static void Reset()
		{
			activeScene = "Preloader";
			loaded.Clear();
			loaded.Add(activeScene);
			pending.Clear();
		}
	}
}
