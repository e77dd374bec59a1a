// Stand-in for the Unity engine's SceneManager: a scene is a name; loading one destroys what is not kept with
// DontDestroyOnLoad. A scene holds no objects unless the start or a test puts them there (sceneLoaded tells when).
using System;
using System.Collections.Generic;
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
	}

	public static class SceneManager
	{
		static string activeScene = "Preloader";
		static readonly List<KeyValuePair<string, LoadSceneMode>> pending = new List<KeyValuePair<string, LoadSceneMode>>();

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene()
		{
			return new Scene(activeScene);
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
					activeScene = load.Key;
				}
				sceneLoaded?.Invoke(new Scene(load.Key), load.Value);
			}
		}

		internal static void Reset()
		{
			activeScene = "Preloader";
			pending.Clear();
		}
	}
}
