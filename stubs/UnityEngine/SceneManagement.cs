// Plain stand-in for the Unity engine: scenes built by builders the start registers, loaded and unloaded at frame ends.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	internal sealed class SceneData
	{
		internal int handle;
		internal string name;
		internal bool loaded;
	}

	public enum LoadSceneMode
	{
		Single,
		Additive,
	}

	public struct Scene
	{
		internal SceneData data;

		public string name { get { return data?.name; } }

		public bool isLoaded { get { return data != null && data.loaded; } }

		public bool IsValid()
		{
			return data != null && data.loaded;
		}
	}

	public static class SceneManager
	{
		internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		internal static readonly List<SceneData> loaded = new List<SceneData>();
		internal static SceneData ddol, active, building;
		static readonly List<(int frame, string name, LoadSceneMode mode, SceneData unload, AsyncOperation op)> pending = new List<(int, string, LoadSceneMode, SceneData, AsyncOperation)>();
		static int handles;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;

		static SceneManager()
		{
			Reset();
		}

		internal static void Reset()
		{
			builders.Clear();
			loaded.Clear();
			pending.Clear();
			sceneLoaded = null;
			sceneUnloaded = null;
			ddol = new SceneData { handle = ++handles, name = "DontDestroyOnLoad", loaded = true };
			active = new SceneData { handle = ++handles, name = "", loaded = true };
			loaded.Add(active);
			building = null;
		}

		internal static SceneData SceneForNew()
		{
			return building ?? active;
		}

		public static Scene GetSceneByName(string name)
		{
			return new Scene { data = loaded.Find(s => s.name == name) };
		}

		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded || scene.data == ddol)
			{
				return false;
			}
			active = scene.data;
			return true;
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			pending.Add((Engine.frame, sceneName, mode, null, new AsyncOperation()));
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			LoadScene(EngineHost.BuildScenes[sceneBuildIndex]);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var op = new AsyncOperation();
			pending.Add((Engine.frame + 1, sceneName, mode, null, op));
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			var op = new AsyncOperation();
			// Any loaded scene may be unloaded here, even the last one, but Unity refuses to
			// unload the last loaded scene.
			pending.Add((Engine.frame + 1, null, LoadSceneMode.Additive, scene.data, op));
			return op;
		}

		// Runs at the end of a frame: the loads and unloads that are due.
		internal static void RunPending()
		{
			foreach (var p in pending.ToArray())
			{
				if (p.frame > Engine.frame)
				{
					continue;
				}
				pending.Remove(p);
				if (p.unload != null)
				{
					Unload(p.unload);
				}
				else
				{
					Load(p.name, p.mode);
				}
				p.op.isDone = true;
			}
		}

		static void Load(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (SceneData s in loaded.ToArray())
				{
					Unload(s);
				}
			}
			var scene = new SceneData { handle = ++handles, name = name, loaded = true };
			loaded.Add(scene);
			if (mode == LoadSceneMode.Single)
			{
				active = scene;
			}
			// A name with no registered builder still loads here, as an empty scene that becomes
			// active in Single mode and raises sceneLoaded. Unity logs an error for a scene not in
			// the build and loads nothing.
			if (builders.TryGetValue(name, out Action build))
			{
				building = scene;
				Engine.suspend++;
				try
				{
					build();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				finally
				{
					Engine.suspend--;
					building = null;
				}
				foreach (GameObject go in Engine.objects.ToArray())
				{
					if (go.transform.parentT == null)
					{
						Engine.Sync(go);
					}
				}
			}
			sceneLoaded?.Invoke(new Scene { data = scene }, mode);
		}

		static void Unload(SceneData scene)
		{
			if (!scene.loaded || scene == ddol)
			{
				return;
			}
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (!go.destroyed && go.scene == scene && go.transform.parentT == null)
				{
					Engine.DestroyNow(go);
				}
			}
			scene.loaded = false;
			loaded.Remove(scene);
			if (active == scene && loaded.Count > 0)
			{
				active = loaded[0];
			}
			sceneUnloaded?.Invoke(new Scene { data = scene });
		}
	}
}
