// Scene-building helpers for the start: objects and prefabs with components, Unity's serialized defaults, inspector-wired calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using Prilalio.Localization;
using UnityEngine;
using UnityEngine.UI;

public static class Make
{
	// Field types that get a child object named after the field when left unset (the prefab's own UI parts).
	static readonly Type[] uiTypes = { typeof(Text), typeof(UnityEngine.UI.Button), typeof(Prilalio.Button), typeof(Image), typeof(RawImage), typeof(Slider), typeof(Dropdown), typeof(CanvasGroup), typeof(Animator), typeof(LocalizedText), typeof(LocalizedTextDynamic) };

	// A new object (a child of parent when given) with the components.
	public static GameObject Go(string name, Transform parent, params Type[] types)
	{
		var go = new GameObject(name);
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		foreach (Type t in types)
		{
			go.AddComponent(t);
		}
		return go;
	}

	public static T Go<T>(string name, Transform parent = null) where T : Component
	{
		return Go(name, parent, typeof(T)).GetComponent<T>();
	}

	public static T Go<T>(string name, Component parent) where T : Component
	{
		return Go<T>(name, parent.transform);
	}

	// A prefab asset: never awake or updated itself, cloned by Instantiate.
	public static GameObject Prefab(string name, params Type[] types)
	{
		GameObject go = EngineHost.MakePrefab(new GameObject(name));
		foreach (Type t in types)
		{
			go.AddComponent(t);
		}
		return go;
	}

	public static T Prefab<T>(string name = null) where T : Component
	{
		return Prefab(name ?? typeof(T).Name, typeof(T)).GetComponent<T>();
	}

	// A button that calls target.method when clicked (a persistent call set in the inspector).
	public static GameObject Button(string name, Transform parent, Component target, string method)
	{
		GameObject go = Go(name, parent, typeof(Prilalio.Button));
		Call(go.GetComponent<Prilalio.Button>(), "onClick", target, method);
		return go;
	}

	// Makes the object clickable into its own component's method (adds a Button when it has none).
	public static T Clickable<T>(T target, string method = "OnClick") where T : Component
	{
		UnityEngine.UI.Button button = target.GetComponent<UnityEngine.UI.Button>() ?? target.gameObject.AddComponent<Prilalio.Button>();
		Call(button, "onClick", target, method);
		return target;
	}

	public static void Call(Component source, string eventName, Component target, string method)
	{
		var call = source.gameObject.AddComponent<InspectorCall>();
		call.Source = source;
		call.Event = eventName;
		call.Target = target;
		call.Method = method;
	}

	// Gives every game component under root what Unity's deserialisation would: "" strings, empty arrays and lists,
	// [Serializable] class instances, and a child object for each unset UI field and container (non-prefab GameObject).
	public static void Fill(Component root)
	{
		foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
		{
			if (mb.GetType().Assembly == typeof(Make).Assembly || mb.GetType().Assembly == typeof(GameObject).Assembly)
			{
				continue;
			}
			for (Type t = mb.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && f.GetValue(mb) == null)
					{
						object value = Default(f.FieldType, f.Name, mb.transform);
						if (value != null)
						{
							f.SetValue(mb, value);
						}
					}
				}
			}
		}
	}

	public static void Fill(GameObject root)
	{
		Fill(root.transform);
	}

	static object Default(Type type, string name, Transform owner)
	{
		if (type == typeof(string))
		{
			return "";
		}
		if (type.IsArray)
		{
			return Array.CreateInstance(type.GetElementType(), 0);
		}
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
		{
			return Activator.CreateInstance(type);
		}
		if (name.Contains("Prefab") || name.Contains("Template"))
		{
			return null;
		}
		if (type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform))
		{
			GameObject go = Go(name, owner);
			return type == typeof(GameObject) ? go : go.transform;
		}
		if (Array.IndexOf(uiTypes, type) >= 0)
		{
			GameObject go = Go(name, owner);
			Component c = go.AddComponent(type);
			Fill(go);
			return c;
		}
		if (!typeof(UnityEngine.Object).IsAssignableFrom(type) && type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null)
		{
			return Activator.CreateInstance(type);
		}
		return null;
	}
}

// Stands in for a persistent call set in the inspector: adds Target.Method as a listener of the UnityEvent Event on Source.
// Its links are serialized fields, so Instantiate points a copy at the copied objects.
public class InspectorCall : MonoBehaviour
{
	public Component Source;
	public string Event;
	public Component Target;
	public string Method;

	void Awake()
	{
		Type type = Source.GetType();
		object evt = type.GetProperty(Event)?.GetValue(Source) ?? type.GetField(Event).GetValue(Source);
		MethodInfo add = evt.GetType().GetMethod("AddListener");
		add.Invoke(evt, new object[] { Delegate.CreateDelegate(add.GetParameters()[0].ParameterType, Target, Method) });
	}
}
