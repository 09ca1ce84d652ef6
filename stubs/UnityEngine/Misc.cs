// Plain stand-in for the Unity engine: Debug, Application, PlayerPrefs, Resources, attributes and the inert parts (rendering, audio, downloads), a fixed top-down camera and a raycast against sphere colliders.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine.Audio;

namespace UnityEngine
{
	public static class Debug
	{
		static readonly object gate = new object();

		static void Write(string prefix, object message)
		{
			lock (gate)
			{
				Console.WriteLine(prefix + (message ?? "Null"));
			}
		}

		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("[warning] ", message); }
		public static void LogError(object message) { Write("[error] ", message); }
		public static void LogException(Exception exception) { Write("[error] ", exception); }
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork,
	}

	public static class Application
	{
		/// <summary>
		/// These answers are fixed: never the editor, always Android and always version "1.0",
		/// whatever the host really is. Unity reports the running player instead.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string version { get { return "1.0"; } }
		public static NetworkReachability internetReachability { get { return EngineHost.Reachability; } }
		public static string persistentDataPath { get { return Folder("persistent"); } }
		public static string temporaryCachePath { get { return Folder("cache"); } }

		static string Folder(string name)
		{
			string path = Path.Combine(EngineHost.DataFolder, name);
			Directory.CreateDirectory(path);
			return path;
		}

		public static void OpenURL(string url)
		{
			// This only logs the URL, while Unity hands it to the system to open.
			Debug.Log("OpenURL: " + url);
		}

		public static void Quit()
		{
			// This only raises EngineHost's flag, while Unity ends the player itself.
			EngineHost.QuitRequested = true;
		}
	}

	public static class PlayerPrefs
	{
		internal static Dictionary<string, string> prefs;

		static string FilePath
		{
			get { return Path.Combine(EngineHost.DataFolder, "PlayerPrefs.json"); }
		}

		static Dictionary<string, string> Prefs
		{
			get
			{
				if (prefs == null)
				{
					prefs = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : null;
					prefs ??= new Dictionary<string, string>();
				}
				return prefs;
			}
		}

		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Prefs.TryGetValue(key, out string v) ? v : defaultValue; }

		public static void SetString(string key, string value)
		{
			// Each set writes the whole file at once, whereas Unity keeps changes in memory until
			// Save or quit.
			Prefs[key] = value;
			Save();
		}

		public static void DeleteAll()
		{
			Prefs.Clear();
			Save();
		}

		public static void Save()
		{
			Directory.CreateDirectory(EngineHost.DataFolder);
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs, Formatting.Indented));
		}
	}

	public class TextAsset : Object
	{
		readonly string content;

		public TextAsset(string text)
		{
			content = text;
		}

		public string text { get { return content; } }
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		// Registered objects first; else a TextAsset from the file ResourcesFolder/path (any extension).
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (registered.TryGetValue(path, out Object o) && systemTypeInstance.IsInstanceOfType(o) && o)
			{
				return o;
			}
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				return null;
			}
			string full = Path.Combine(EngineHost.ResourcesFolder, path);
			foreach (string ext in new[] { "", ".json", ".txt", ".bytes" })
			{
				if (File.Exists(full + ext))
				{
					return new TextAsset(File.ReadAllText(full + ext)) { name = Path.GetFileName(path) };
				}
			}
			string dir = Path.GetDirectoryName(full);
			if (Directory.Exists(dir))
			{
				foreach (string file in Directory.GetFiles(dir))
				{
					if (Path.GetFileNameWithoutExtension(file) == Path.GetFileName(full))
					{
						return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
					}
				}
			}
			return null;
		}
	}

	public static class Screen
	{
		/// <summary>
		/// The screen is a fixed 1080 by 1920 portrait, and its safe area is the whole screen.
		/// Unity reports the device's real values.
		/// </summary>
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
		public static Rect safeArea { get { return new Rect(0, 0, 1080, 1920); } }
		public static int sleepTimeout { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public static class SystemInfo
	{
		internal static string id;

		// A stable id kept in the data folder.
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (id == null)
				{
					string file = Path.Combine(EngineHost.DataFolder, "device-id");
					if (File.Exists(file))
					{
						id = File.ReadAllText(file).Trim();
					}
					else
					{
						id = Guid.NewGuid().ToString("N");
						Directory.CreateDirectory(EngineHost.DataFolder);
						File.WriteAllText(file, id);
					}
				}
				return id;
			}
		}
	}

	public static class Caching
	{
		public static bool ready { get { return true; } }
	}

	public sealed class AssetBundle : Object
	{
		/// <summary>
		/// These always give null and false here, so callers of this stub never get a bundle or an
		/// asset.
		/// </summary>
		public static AssetBundle LoadFromFile(string path) { return null; }
		public bool Contains(string name) { return false; }
		public T LoadAsset<T>(string name) where T : Object { return null; }
	}

	public sealed class WWW : IDisposable
	{
		public WWW(string url)
		{
			this.url = url;
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
		public string url { get; }
		/// <summary>
		/// Nothing is downloaded here: error is always set and text is always empty. Unity's WWW
		/// actually fetches the URL.
		/// </summary>
		public string error { get { return "not available"; } }
		public string text { get { return ""; } }
		public AssetBundle assetBundle { get { return null; } }
		public void Dispose() { }
	}

	public struct LayerMask
	{
		static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

		public static int NameToLayer(string layerName)
		{
			int i = layers.IndexOf(layerName);
			// Unity returns -1 for an unknown name, but this stub adds the name as a new layer
			// while fewer than 32 exist. A null name still gives -1, and an empty name matches the
			// first blank entry, 3.
			if (i < 0 && !string.IsNullOrEmpty(layerName) && layers.Count < 32)
			{
				layers.Add(layerName);
				i = layers.Count - 1;
			}
			return i;
		}
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }
	[AttributeUsage(AttributeTargets.All)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.All)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.All)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.All)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string fileName { get; set; }
		public string menuName { get; set; }
		public int order { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type type;

		public RequireComponent(Type requiredComponent)
		{
			type = requiredComponent;
		}
	}

	// Inert assets: blank placeholders the start may construct.
	public class Sprite : Object { }
	public class Shader : Object { }
	public class AudioClip : Object { public float length { get; set; } }
	public class Texture : Object { }
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { }
		public void SetPixels(Color[] colors) { }
		public void Apply() { }
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { }
		public RenderTexture(RenderTexture textureToCopy) { }
		public void DiscardContents() { }
		public void Release() { }
	}

	public class Material : Object
	{
		public Material() { }

		public Material(Material source)
		{
			color = source.color;
			shader = source.shader;
			mainTexture = source.mainTexture;
		}

		public Color color { get; set; } = Color.white;
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public void SetTexture(string name, Texture value) { }
		public void SetTextureOffset(string name, Vector2 value) { }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public class Renderer : Component
	{
		Material shared;

		public Material material
		{
			// This hands back the shared material itself and creates one if none is set. Unity's
			// material getter gives the renderer its own copy instead.
			get { return shared ??= new Material(); }
			set { shared = value; }
		}

		public Material sharedMaterial
		{
			get { return shared; }
			set { shared = value; }
		}
	}

	public class MeshRenderer : Renderer { }
	public class MeshFilter : Component { public Mesh mesh { get; set; } }
	public class Collider : Component { }
	public class BoxCollider : Collider { public Vector3 size { get; set; } = Vector3.one; }
	public class SphereCollider : Collider { public Vector3 center { get; set; } public float radius { get; set; } = 0.5f; }

	public enum ForceMode
	{
		Impulse = 1,
	}

	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f) { }
		public void AddTorque(Vector3 torque) { }
		public void AddTorque(Vector3 torque, ForceMode mode) { }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public Transform transform { get; set; }
	}

	// Only sphere colliders on the mask's layers are there to hit (a tank's touch sphere); nothing else is.
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default;
			float best = maxDistance;
			foreach (SphereCollider s in Object.FindObjectsOfType<SphereCollider>())
			{
				Vector3 toCentre = s.transform.position + s.center - ray.origin;
				float along = Vector3.Dot(toCentre, ray.direction);
				Vector3 across = toCentre - ray.direction * along;
				float miss = Vector3.Dot(across, across) - s.radius * s.radius;
				float distance = along - (float)System.Math.Sqrt(Mathf.Max(0f, -miss));
				if ((layerMask & (1 << s.gameObject.layer)) != 0 && miss <= 0f && distance >= 0f && distance <= best)
				{
					best = distance;
					hitInfo = new RaycastHit { point = ray.origin + ray.direction * distance, transform = s.transform };
				}
			}
			return hitInfo.transform != null;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = default; return false; }
	}

	public class Camera : Behaviour
	{
		internal static Camera cached;

		// The first active camera tagged MainCamera; one is made (kept across scenes) when there is none.
		public static Camera main
		{
			get
			{
				if (cached && cached.go.activeInHierarchy && cached.go.tag == "MainCamera")
				{
					return cached;
				}
				foreach (Camera c in FindObjectsOfType<Camera>())
				{
					if (c.go.tag == "MainCamera")
					{
						return cached = c;
					}
				}
				// Unity returns null when no camera is tagged MainCamera, while this stub makes
				// one instead.
				var go = new GameObject("Main Camera") { tag = "MainCamera" };
				DontDestroyOnLoad(go);
				return cached = go.AddComponent<Camera>();
			}
		}

		public float aspect { get; set; } = Screen.width / (float)Screen.height;
		public float fieldOfView { get; set; } = 60f;
		public RenderTexture targetTexture { get; set; }
		// A fixed top-down view: screen point (x, y) looks straight down onto world (x, z).
		public Vector3 WorldToScreenPoint(Vector3 position) { return new Vector3(position.x, position.z, 1000f - position.y); }
		public Ray ScreenPointToRay(Vector3 pos) { return new Ray(new Vector3(pos.x, 1000f, pos.y), Vector3.down); }
	}

	public class Canvas : Behaviour { public float scaleFactor { get; set; } = 1f; }
	public class CanvasGroup : Behaviour { public float alpha { get; set; } = 1f; }

	public struct AnimatorStateInfo
	{
		/// <summary>
		/// Both values are fixed at 1, so an animation looks finished at once. Unity reports the
		/// playing state's real length and progress.
		/// </summary>
		public float length { get { return 1f; } }
		public float normalizedTime { get { return 1f; } }
	}

	public class Animator : Behaviour
	{
		public float speed { get; set; } = 1f;
		public void Play(string stateName) { }
		public void SetBool(string name, bool value) { }
		public void SetTrigger(string name) { }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return default; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		/// <summary>
		/// This always reports not playing, since Play and Stop do nothing. Unity reports the real
		/// playback state.
		/// </summary>
		public bool isPlaying { get { return false; } }
		public bool loop { get; set; }
		public float pitch { get; set; } = 1f;
		public float volume { get; set; } = 1f;
		public AudioMixerGroup outputAudioMixerGroup { get; set; }
		public void Play() { }
		public void Stop() { }
	}

	public class ParticleSystem : Component
	{
		float speed = 1f;

		public struct MainModule
		{
			internal ParticleSystem ps;

			public float simulationSpeed
			{
				get { return ps.speed; }
				set { ps.speed = value; }
			}
		}

		public struct ShapeModule
		{
			internal ParticleSystem ps;

			public MeshRenderer meshRenderer
			{
				get { return ps.shapeRenderer; }
				set { ps.shapeRenderer = value; }
			}
		}

		MeshRenderer shapeRenderer;
		public MainModule main { get { return new MainModule { ps = this }; } }
		public ShapeModule shape { get { return new ShapeModule { ps = this }; } }
		public bool isPlaying { get { return false; } }
		public void Play() { }
		public void Stop(bool withChildren = true) { }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object { }

	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> values = new Dictionary<string, float>();

		public bool GetFloat(string name, out float value)
		{
			return values.TryGetValue(name, out value);
		}

		public bool SetFloat(string name, float value)
		{
			values[name] = value;
			return true;
		}
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class FormerlySerializedAsAttribute : Attribute
	{
		public FormerlySerializedAsAttribute(string oldName) { }
	}
}

namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
