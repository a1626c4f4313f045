using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

// What the Unity editor's saved scenes hold: objects, components and their serialized fields, set here in code.
static class SceneKit {
	public static GameObject Go(string name, Transform parent = null, params Type[] components) {
		var go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent, false);
		foreach (var t in components)
			go.AddComponent(t);
		return go;
	}

	public static GameObject UI(string name, Transform parent, float x = 0, float y = 0, float w = 100, float h = 40, params Type[] components) {
		var go = new GameObject(name, typeof(RectTransform));
		if (parent != null)
			go.transform.SetParent(parent, false);
		var rt = (RectTransform)go.transform;
		rt.position = new Vector3(x, y, 0);
		rt.sizeDelta = new Vector2(w, h);
		foreach (var t in components)
			go.AddComponent(t);
		return go;
	}

	public static T Add<T>(GameObject go) where T : Component {
		return go.AddComponent<T>();
	}

	// Sets a serialized field (public or private, also of a base class), as the inspector does.
	public static T Set<T>(T target, string field, object value) {
		for (var type = target.GetType(); type != null; type = type.BaseType) {
			var f = type.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			if (f != null) {
				f.SetValue(target, value);
				return target;
			}
		}
		throw new MissingFieldException(target.GetType().Name, field);
	}

	public static object Get(object target, string field) {
		for (var type = target.GetType(); type != null; type = type.BaseType) {
			var f = type.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			if (f != null)
				return f.GetValue(target);
		}
		throw new MissingFieldException(target.GetType().Name, field);
	}

	// A persistent listener as a saved scene wires it: event field name on the component, the action to call.
	public static void On(object target, string eventField, UnityAction action) {
		((UnityEvent)Get(target, eventField)).AddListener(action);
	}

	public static LayerMask Mask(params int[] layers) {
		int v = 0;
		foreach (var l in layers)
			v |= 1 << l;
		LayerMask m = v;
		return m;
	}
}
