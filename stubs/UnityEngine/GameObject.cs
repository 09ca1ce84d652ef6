// Plain stand-in for the Unity engine: GameObject, Component, Behaviour, Transform and RectTransform (hierarchy, activation, component lookup).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool _active = true;
		internal bool isAsset;
		internal SceneData scene;

		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name, params Type[] components)
		{
			_name = name;
			scene = SceneManager.SceneForNew();
			Engine.objects.Add(this);
			// Every object gets a RectTransform here, even outside any canvas, whereas Unity gives
			// a new GameObject a plain Transform.
			var t = new RectTransform();
			t.go = this;
			this.components.Add(t);
			foreach (Type c in components)
			{
				AddComponent(c);
			}
		}

		public GameObject gameObject { get { return this; } }

		public Transform transform { get { return (Transform)components[0]; } }

		public bool activeSelf { get { return _active; } }

		public bool activeInHierarchy
		{
			get
			{
				if (!_active || destroyed)
				{
					return false;
				}
				Transform p = transform.parentT;
				return p == null ? !isAsset : p.go.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (_active != value)
			{
				_active = value;
				Engine.Sync(this);
			}
		}

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		/// <summary>
		/// Only an exact name matches here; Unity's Find also reads a name containing '/' as a path
		/// through the hierarchy, which this stub does not.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (go._name == name && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				return transform;
			}
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(r.type) == null)
				{
					AddComponent(r.type);
				}
			}
			Component c = AddRaw(type);
			if (Engine.suspend == 0 && activeInHierarchy && c is MonoBehaviour mb)
			{
				Engine.SyncOne(mb);
			}
			return c;
		}

		internal Component AddRaw(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			if (c is MonoBehaviour mb)
			{
				Engine.behaviours.Add(mb);
			}
			return c;
		}

		internal Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c.destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T t && !c.destroyed)
				{
					return t;
				}
			}
			return default;
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			Collect(list, false, true);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(list, includeInactive, false);
			return list.Count > 0 ? list[0] : default;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(list, includeInactive, false);
			return list.ToArray();
		}

		internal void Collect<T>(List<T> list, bool includeInactive, bool selfOnly)
		{
			if (!selfOnly && !includeInactive && !activeInHierarchy)
			{
				return;
			}
			foreach (Component c in components)
			{
				if (c is T t && !c.destroyed)
				{
					list.Add(t);
				}
			}
			if (!selfOnly)
			{
				foreach (Transform child in transform.children)
				{
					child.go.Collect(list, includeInactive, false);
				}
			}
		}

		public void SendMessage(string methodName, object value = null)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.destroyed)
				{
					received |= value == null ? Engine.Send(mb, methodName) || Engine.Send(mb, methodName, null, true) : Engine.Send(mb, methodName, value, true) || Engine.Send(mb, methodName);
				}
			}
			if (!received)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}
	}

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject { get { return go; } }

		public Transform transform { get { return go.transform; } }

		public string tag
		{
			get { return go.tag; }
			set { go.tag = value; }
		}

		public bool CompareTag(string tag)
		{
			return go.tag == tag;
		}

		public T GetComponent<T>()
		{
			return go.GetComponent<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			return go.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return go.GetComponentsInChildren<T>(includeInactive);
		}

		public void GetComponentsInChildren<T>(List<T> results)
		{
			results.Clear();
			go.Collect(results, false, false);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parentT)
			{
				if (t.go.activeInHierarchy)
				{
					T found = t.go.GetComponent<T>();
					if (found != null)
					{
						return found;
					}
				}
			}
			return default;
		}
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled != value)
				{
					_enabled = value;
					if (this is MonoBehaviour mb && Engine.suspend == 0 && !destroyed)
					{
						Engine.SyncOne(mb);
					}
				}
			}
		}
	}

	public class Transform : Component
	{
		[NonSerialized] internal Transform parentT;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		Vector3 lp;
		Quaternion lr = Quaternion.identity;
		Vector3 ls = Vector3.one;

		internal Transform()
		{
		}

		internal Transform Root { get { return parentT == null ? this : parentT.Root; } }

		internal Vector3 lossy { get { return parentT == null ? ls : Vector3.Scale(parentT.lossy, ls); } }

		public Transform parent
		{
			get { return parentT; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent, bool worldPositionStays = true)
		{
			if (ReferenceEquals(parent, parentT))
			{
				return;
			}
			Vector3 wp = position;
			Quaternion wr = rotation;
			SceneData s = Root.go.scene;
			if (parentT != null)
			{
				parentT.children.Remove(this);
			}
			parentT = parent;
			if (parent != null)
			{
				parent.children.Add(this);
			}
			else
			{
				go.scene = s;
			}
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
			}
			Engine.Sync(go);
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		/// <summary>
		/// In this stub a root object stays where it is, while Unity also reorders root objects
		/// within their scene.
		/// </summary>
		public void SetSiblingIndex(int index)
		{
			if (parentT != null)
			{
				List<Transform> list = parentT.children;
				list.Remove(this);
				list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
			}
		}

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }

		public Vector3 position
		{
			get { return parentT == null ? lp : parentT.TransformPoint(lp); }
			set { lp = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentT == null ? lr : Quaternion.Mul(parentT.rotation, lr); }
			set { lr = parentT == null ? value : Quaternion.Mul(Quaternion.Inverse(parentT.rotation), value); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 position)
		{
			return this.position + rotation * Vector3.Scale(lossy, position);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 q = Quaternion.Inverse(rotation) * (position - this.position);
			Vector3 s = lossy;
			return new Vector3(s.x == 0 ? 0 : q.x / s.x, s.y == 0 ? 0 : q.y / s.y, s.z == 0 ? 0 : q.z / s.z);
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}

		public void Rotate(Vector3 eulers)
		{
			Rotate(eulers.x, eulers.y, eulers.z);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			lr = Quaternion.Mul(lr, Quaternion.Euler(xAngle, yAngle, zAngle));
		}

		public void Rotate(Vector3 axis, float angle)
		{
			lr = Quaternion.Mul(lr, Quaternion.AngleAxis(angle, axis));
		}
	}

	public class RectTransform : Transform
	{
		internal RectTransform()
		{
		}

		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		/// <summary>
		/// Here offsetMin is a plain stored value. In Unity it is derived from the anchors, pivot
		/// and sizeDelta, and setting it moves and resizes the rect.
		/// </summary>
		public Vector2 offsetMin { get; set; }
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		/// <summary>
		/// Reads and writes localPosition directly and ignores the anchors and the parent's rect,
		/// which Unity takes into account.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		/// <summary>
		/// Built from pivot and sizeDelta alone, whereas Unity adds the parent size spanned by the
		/// anchors, so stretched rects differ. With the defaults this gives (-50, -50, 100, 100).
		/// </summary>
		public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0));
		}
	}
}
