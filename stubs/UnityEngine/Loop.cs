// Plain stand-in for the Unity engine: the frame loop (EngineHost, the driver API), messages, the main-thread SynchronizationContext, Time and Input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		static float? fixedDelta;

		static EngineHost()
		{
			Engine.context.Install();
		}

		public static string DataFolder { get; set; } = Path.Combine(Path.GetTempPath(), "tank-game");
		public static string ResourcesFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static NetworkReachability Reachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool QuitRequested { get; internal set; }
		public static List<string> BuildScenes { get; } = new List<string>();

		public static float? FixedDeltaTime
		{
			get { return fixedDelta; }
			set
			{
				Engine.virtualReal = Time.realtimeSinceStartup;
				fixedDelta = value;
			}
		}

		public static void RegisterScene(string name, Action build)
		{
			SceneManager.builders[name] = build;
		}

		public static void RegisterResource(string path, Object obj)
		{
			Resources.registered[path] = obj;
		}

		// Marks a root object as a prefab asset: kept out of scenes, never awake or updated, cloned by Instantiate.
		public static GameObject MakePrefab(GameObject root)
		{
			root.isAsset = true;
			root.scene = null;
			Engine.Sync(root);
			return root;
		}

		public static IEnumerable<GameObject> RootObjects
		{
			get
			{
				foreach (GameObject go in Engine.objects.ToArray())
				{
					if (!go.destroyed && !go.isAsset && go.transform.parentT == null)
					{
						yield return go;
					}
				}
			}
		}

		public static void PressKey(KeyCode key)
		{
			Input.pending.Add(key);
		}

		public static void SetTouches(params Touch[] touches)
		{
			Input.pendingTouches = touches;
		}

		public static void Frame()
		{
			Engine.Frame();
		}

		public static void RunFor(float seconds)
		{
			float start = Time.realtimeSinceStartup;
			do
			{
				Step();
			}
			while (Time.realtimeSinceStartup - start < seconds);
		}

		public static bool RunUntil(Func<bool> done, float maxSeconds)
		{
			float start = Time.realtimeSinceStartup;
			while (!done())
			{
				if (Time.realtimeSinceStartup - start >= maxSeconds)
				{
					return false;
				}
				Step();
			}
			return true;
		}

		static void Step()
		{
			Engine.Frame();
			if (fixedDelta == null)
			{
				Thread.Sleep(16);
			}
		}

		public static void Quit()
		{
			foreach (MonoBehaviour mb in Engine.behaviours.ToArray())
			{
				if (!mb.destroyed)
				{
					Engine.Send(mb, "OnApplicationQuit");
				}
			}
			QuitRequested = true;
		}

		public static void Reset()
		{
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (!go.destroyed && go.transform.parentT == null)
				{
					Engine.DestroyNow(go);
				}
			}
			Engine.objects.Clear();
			Engine.behaviours.Clear();
			Engine.coroutines.Clear();
			Engine.invokes.Clear();
			Engine.destroyQueue.Clear();
			Engine.context.Clear();
			Engine.frame = 0;
			Engine.time = Engine.deltaTime = Engine.lastReal = Engine.virtualReal = 0;
			Engine.clock.Restart();
			SceneManager.Reset();
			BuildScenes.Clear();
			Resources.registered.Clear();
			PlayerPrefs.prefs = null;
			Input.pending.Clear();
			Input.pendingTouches = null;
			Input.NextFrame();
			Input.NextFrame();
			Camera.cached = null;
			SystemInfo.id = null;
			EventSystems.EventSystem.current = null;
			QuitRequested = false;
		}
	}

	internal static class Engine
	{
		internal class PendingInvoke
		{
			internal MonoBehaviour owner;
			internal string name;
			internal float due;
		}

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
		internal static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
		internal static readonly MainThreadContext context = new MainThreadContext();
		internal static readonly Stopwatch clock = Stopwatch.StartNew();
		internal static int suspend, frame;
		internal static float deltaTime, time, lastReal, virtualReal;
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

		internal static void Frame()
		{
			context.Install();
			frame++;
			if (EngineHost.FixedDeltaTime is float step)
			{
				deltaTime = step;
				virtualReal += step;
			}
			else
			{
				float now = (float)clock.Elapsed.TotalSeconds;
				deltaTime = frame == 1 ? 0.02f : Math.Min(Math.Max(now - lastReal, 0f), 1f / 3f);
				lastReal = now;
			}
			time += deltaTime;
			Input.NextFrame();
			MonoBehaviour[] list = behaviours.ToArray();
			foreach (MonoBehaviour mb in list)
			{
				if (!mb.destroyed && mb.onState && !mb.started)
				{
					mb.started = true;
					Send(mb, "Start");
				}
			}
			// This loop sends only Start and Update, never FixedUpdate or LateUpdate, which Unity
			// calls on every physics step and every frame.
			foreach (MonoBehaviour mb in list)
			{
				if (!mb.destroyed && mb.onState && mb.started)
				{
					Send(mb, "Update");
				}
			}
			foreach (PendingInvoke inv in invokes.ToArray())
			{
				if (inv.due <= time && invokes.Remove(inv) && !inv.owner.destroyed)
				{
					Send(inv.owner, inv.name);
				}
			}
			RunCoroutines(false);
			context.Run();
			RunCoroutines(true);
			foreach ((Object obj, float due) d in destroyQueue.ToArray())
			{
				if (d.due <= time && destroyQueue.Remove(d))
				{
					DestroyNow(d.obj);
				}
			}
			SceneManager.RunPending();
			behaviours.RemoveAll(b => b.destroyed);
			objects.RemoveAll(o => o.destroyed);
			coroutines.RemoveAll(c => c.done);
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (!co.done && co.Ready(endOfFrame))
				{
					co.Step();
				}
			}
		}

		internal static MethodInfo FindMethod(Type type, string name, int argc)
		{
			if (!methods.TryGetValue((type, name, argc), out MethodInfo found))
			{
				for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == name && m.GetParameters().Length == argc && !m.IsGenericMethodDefinition)
						{
							found = m;
							break;
						}
					}
				}
				methods[(type, name, argc)] = found;
			}
			return found;
		}

		// Calls a message by name on any access level; exceptions are logged. Returns false when there is no such method.
		internal static bool Send(MonoBehaviour mb, string name, object arg = null, bool hasArg = false)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, hasArg ? 1 : 0);
			if (m == null)
			{
				return false;
			}
			try
			{
				object result = m.Invoke(mb, hasArg ? new[] { arg } : null);
				if (result is System.Collections.IEnumerator e && !mb.destroyed && mb.gameObject.activeInHierarchy)
				{
					mb.StartCoroutine(e);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return true;
		}

		internal static void Sync(GameObject go)
		{
			if (suspend == 0 && !go.destroyed)
			{
				SyncTree(go);
			}
		}

		static void SyncTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					SyncOne(mb);
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				SyncTree(child.go);
			}
		}

		// Brings one behaviour's Awake/OnEnable/OnDisable state in line with its object's activity.
		internal static void SyncOne(MonoBehaviour mb)
		{
			if (mb.destroyed)
			{
				return;
			}
			bool active = mb.go.activeInHierarchy;
			if (active && !mb.awoken)
			{
				mb.awoken = true;
				Send(mb, "Awake");
			}
			bool on = !mb.destroyed && mb._enabled && mb.go.activeInHierarchy;
			if (on != mb.onState)
			{
				mb.onState = on;
				Send(mb, on ? "OnEnable" : "OnDisable");
			}
			if (!mb.go.activeInHierarchy)
			{
				mb.StopRoutines();
			}
		}

		internal static void QueueDestroy(Object obj, float t)
		{
			destroyQueue.Add((obj, t > 0 ? time + t : float.MinValue));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
			{
				return;
			}
			if (obj is GameObject go)
			{
				var all = new List<GameObject>();
				Gather(go, all);
				foreach (GameObject g in all)
				{
					foreach (Component c in g.components.ToArray())
					{
						if (c is MonoBehaviour mb && mb.onState)
						{
							mb.onState = false;
							Send(mb, "OnDisable");
						}
					}
				}
				foreach (GameObject g in all)
				{
					foreach (Component c in g.components.ToArray())
					{
						Finish(c);
					}
					g.destroyed = true;
				}
				go.transform.parentT?.children.Remove(go.transform);
			}
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
			}
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb && mb.onState)
				{
					mb.onState = false;
					Send(mb, "OnDisable");
				}
				Finish(c);
				c.go.components.Remove(c);
			}
			else
			{
				obj.destroyed = true;
			}
		}

		static void Gather(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (Transform child in go.transform.children.ToArray())
			{
				Gather(child.go, all);
			}
		}

		static void Finish(Component c)
		{
			if (c.destroyed)
			{
				return;
			}
			if (c is MonoBehaviour mb)
			{
				if (mb.awoken)
				{
					Send(mb, "OnDestroy");
				}
				mb.StopRoutines();
				invokes.RemoveAll(i => i.owner == (object)mb);
			}
			c.destroyed = true;
		}
	}

	// Runs work posted from any thread inside the next frame, so async code continues in the frame loop.
	internal sealed class MainThreadContext : SynchronizationContext
	{
		readonly ConcurrentQueue<(SendOrPostCallback call, object state, ManualResetEventSlim done)> queue = new ConcurrentQueue<(SendOrPostCallback, object, ManualResetEventSlim)>();
		int thread = -1;

		internal void Install()
		{
			thread = Environment.CurrentManagedThreadId;
			if (Current != this)
			{
				SetSynchronizationContext(this);
			}
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			queue.Enqueue((d, state, null));
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			if (Environment.CurrentManagedThreadId == thread)
			{
				d(state);
				return;
			}
			var done = new ManualResetEventSlim();
			queue.Enqueue((d, state, done));
			done.Wait();
		}

		public override SynchronizationContext CreateCopy()
		{
			return this;
		}

		internal void Run()
		{
			int n = queue.Count;
			while (n-- > 0 && queue.TryDequeue(out var item))
			{
				try
				{
					item.call(item.state);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				finally
				{
					item.done?.Set();
				}
			}
		}

		internal void Clear()
		{
			while (queue.TryDequeue(out var item))
			{
				item.done?.Set();
			}
		}
	}

	public static class Time
	{
		public static float deltaTime { get { return Engine.deltaTime; } }

		public static float time { get { return Engine.time; } }

		/// <summary>
		/// When a fixed step is set, this returns a virtual clock that advances by that step each
		/// frame instead of real time as in Unity, so RunFor and RunUntil measure simulated
		/// seconds.
		/// </summary>
		public static float realtimeSinceStartup { get { return EngineHost.FixedDeltaTime != null ? Engine.virtualReal : (float)Engine.clock.Elapsed.TotalSeconds; } }
	}

	public enum KeyCode
	{
		/// <summary>
		/// This stub defines only two key codes, and their numbers match Unity's.
		/// </summary>
		Escape = 27,
		Space = 32,
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled,
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		internal static HashSet<KeyCode> pending = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		internal static Touch[] pendingTouches;
		static Touch[] current = new Touch[0];

		internal static void NextFrame()
		{
			up = down;
			down = pending;
			pending = new HashSet<KeyCode>();
			// Touches set through EngineHost.SetTouches last one frame only: unless they are set
			// again, the next frame sees none, whereas Unity keeps reporting a finger that is
			// still held.
			current = pendingTouches ?? new Touch[0];
			pendingTouches = null;
		}

		/// <summary>
		/// A key passed to EngineHost.PressKey reads as down during the next frame only and as up
		/// during the frame after. This stub has no held state like Unity's GetKey.
		/// </summary>
		public static bool GetKeyDown(KeyCode key)
		{
			return down.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return up.Contains(key);
		}

		// The mouse follows the first touch, as Unity does on a phone.
		public static bool GetMouseButton(int button)
		{
			return button == 0 && current.Length > 0 && current[0].phase != TouchPhase.Ended && current[0].phase != TouchPhase.Canceled;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && current.Length > 0 && current[0].phase == TouchPhase.Began;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && current.Length > 0 && (current[0].phase == TouchPhase.Ended || current[0].phase == TouchPhase.Canceled);
		}

		public static Vector3 mousePosition { get { return current.Length > 0 ? (Vector3)current[0].position : Vector3.zero; } }

		public static int touchCount { get { return current.Length; } }

		public static Touch[] touches { get { return (Touch[])current.Clone(); } }
	}
}
