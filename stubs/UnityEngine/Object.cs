// Plain stand-in for the Unity engine: Object (destroyed-is-null, Destroy, Find, Instantiate as a deep clone of the hierarchy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		internal string _name = "";
		internal bool destroyed;

		public string name
		{
			get { return this is Component c ? c.gameObject._name : _name; }
			set
			{
				if (this is Component c)
				{
					c.gameObject._name = value;
				}
				else
				{
					_name = value;
				}
			}
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return (object)o != null && !o.destroyed;
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
			{
				return false;
			}
			return this == (Object)other;
		}

		public override int GetHashCode()
		{
			return RuntimeHelpers.GetHashCode(this);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public static void Destroy(Object obj, float t = 0f)
		{
			if ((object)obj != null)
			{
				Engine.QueueDestroy(obj, t);
			}
		}

		public static void DestroyImmediate(Object obj)
		{
			if ((object)obj != null)
			{
				Engine.DestroyNow(obj);
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
			{
				go.transform.Root.gameObject.scene = SceneManagement.SceneManager.ddol;
			}
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			T[] all = FindObjectsOfType<T>();
			return all.Length > 0 ? all[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy)
				{
					continue;
				}
				if (go is T g)
				{
					found.Add(g);
				}
				foreach (Component c in go.components)
				{
					if (c is T t && !c.destroyed)
					{
						found.Add(t);
					}
				}
			}
			return found.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Clone(original, null, true, false, default, default);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Clone(original, parent, false, false, default, default);
		}

		public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
		{
			return (T)Clone(original, parent, instantiateInWorldSpace, false, default, default);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Clone(original, null, true, true, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Clone(original, parent, true, true, position, rotation);
		}

		static Object Clone(Object original, Transform parent, bool worldStays, bool setPose, Vector3 pos, Quaternion rot)
		{
			if ((object)original == null || original.destroyed)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				// An Object that is neither a GameObject nor a component, such as a
				// ScriptableObject, gets a shallow memberwise copy here, so its lists and other
				// reference fields stay shared with the original. Unity copies the serialized
				// fields of such an object instead.
				var copy = (Object)memberwiseClone.Invoke(original, null);
				copy._name = original._name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<(Component, Component)>();
			GameObject root;
			Engine.suspend++;
			try
			{
				root = CloneTree(src, map, pairs);
				foreach ((Component from, Component to) in pairs)
				{
					CopyFields(from, to, map, 0);
					if (from is Behaviour b)
					{
						((Behaviour)to)._enabled = b._enabled;
					}
				}
				root._name = src._name + "(Clone)";
				Transform rt = root.transform;
				if (parent != null)
				{
					rt.parentT = parent;
					parent.children.Add(rt);
				}
				if (setPose)
				{
					rt.position = pos;
					rt.rotation = rot;
				}
				else if (parent == null || worldStays)
				{
					rt.position = src.transform.position;
					rt.rotation = src.transform.rotation;
				}
			}
			finally
			{
				Engine.suspend--;
			}
			Engine.Sync(root);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			var go = new GameObject(src._name);
			go._active = src._active;
			go.layer = src.layer;
			go.tag = src.tag;
			map[src] = go;
			foreach (Component c in src.components)
			{
				Component n = c is Transform ? go.transform : go.AddRaw(c.GetType());
				map[c] = n;
				pairs.Add((c, n));
			}
			foreach (Transform child in src.transform.children)
			{
				GameObject cg = CloneTree(child.gameObject, map, pairs);
				cg.transform.parentT = go.transform;
				go.transform.children.Add(cg.transform);
			}
			return go;
		}

		static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		static readonly Assembly stubs = typeof(Object).Assembly;

		// Copies the fields Unity would serialize (public or [SerializeField], of a serializable type); the stand-in's own components copy all but [NonSerialized].
		static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
		{
			for (Type t = from.GetType(); t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (Copies(f))
					{
						f.SetValue(to, CloneValue(f.GetValue(from), map, depth));
					}
				}
			}
		}

		static bool Copies(FieldInfo f)
		{
			if (f.IsDefined(typeof(NonSerializedAttribute), false))
			{
				return false;
			}
			if (f.DeclaringType.Assembly == stubs)
			{
				return true;
			}
			if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
			{
				return false;
			}
			return Serializable(f.FieldType);
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
			}
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract)
			{
				return false;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type e = t.GetGenericArguments()[0];
				return !e.IsArray && !(e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)) && Serializable(e);
			}
			if (t.Assembly == stubs)
			{
				return true;
			}
			if (t.IsGenericType || (t.Namespace != null && t.Namespace.StartsWith("System")))
			{
				return false;
			}
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object CloneValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null)
			{
				return null;
			}
			if (v is Object o)
			{
				return map.TryGetValue(o, out object m) ? m : o;
			}
			Type t = v.GetType();
			if (v is Delegate d)
			{
				return d.Target is Object target && map.TryGetValue(target, out object m2) ? Delegate.CreateDelegate(t, m2, d.Method) : d;
			}
			if (t.IsPrimitive || t.IsEnum || v is string || (t.IsValueType && t.Assembly == stubs))
			{
				return v;
			}
			if (v is Array a)
			{
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					n.SetValue(CloneValue(a.GetValue(i), map, depth), i);
				}
				return n;
			}
			if (v is IList l && t.IsGenericType)
			{
				var n = (IList)Activator.CreateInstance(t);
				foreach (object e in l)
				{
					n.Add(CloneValue(e, map, depth));
				}
				return n;
			}
			if (depth >= 7)
			{
				return t.IsValueType ? v : null;
			}
			object copy = t.IsValueType ? v : (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t));
			CopyFields(v, copy, map, depth + 1);
			return copy;
		}
	}

	/// <summary>
	/// Empty here. There is no CreateInstance as in Unity, and Instantiate on one makes the shallow
	/// copy in Clone.
	/// </summary>
	public class ScriptableObject : Object
	{
	}
}
