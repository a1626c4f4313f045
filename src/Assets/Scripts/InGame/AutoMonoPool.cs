/*
 * GetToUse reuses the newest idle instance or makes a new one, records it in used and returns its
 * T component. Discard deactivates an instance and moves it back to idle. maxCount caps only the
 * number in use, and only when positive.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brivavan {
	// A pool of prefab instances under one parent, keyed by GameObject instance id while in use.
	public class AutoMonoPool {
		Object prefab;
		GameObject parent;
		int maxCount;	// -1: no limit
		List<GameObject> idle = new List<GameObject>();
		Dictionary<int, GameObject> used = new Dictionary<int, GameObject>();

		public AutoMonoPool(Object _prefab, GameObject _parent, int _maxCount = -1) {
			prefab = _prefab;
			parent = _parent;
			maxCount = _maxCount;
		}

		public T GetToUse<T>(bool active) where T : Component {
			GameObject go = null;
			// Idle objects destroyed elsewhere compare equal to null and are dropped here.
			while (go == null && idle.Count > 0) {
				go = idle[idle.Count - 1];
				idle.RemoveAt(idle.Count - 1);
			}
			if (go == null) {
				// The limit applies only when creating: with maxCount 3 and 3 in use this gives
				// null, while a reused idle object is still handed out.
				if (maxCount > 0 && used.Count >= maxCount) {
					return null;
				}
				// With a parent the instance is created under it, otherwise at the scene root.
				Object obj = parent != null ? Object.Instantiate(prefab, parent.transform) : Object.Instantiate(prefab);
				go = obj as GameObject;
				// A prefab given as a component instantiates as that component, so its GameObject
				// is taken.
				if (go == null && obj is Component) {
					go = ((Component)obj).gameObject;
				}
				if (go == null) {
					return null;
				}
			}
			used[go.GetInstanceID()] = go;
			// With active false, a reused object stays inactive as Discard left it.
			if (active) {
				go.SetActive(true);
			}
			// Null if the object lacks T, though it stays counted in used.
			return go.GetComponent<T>();
		}

		/// <summary>
		/// id is the GameObject's instance id, the same value BulletFlyBeh raises in onBehEnd.
		/// </summary>
		public T GetUsing<T>(int id) where T : Component {
			GameObject go;
			if (used.TryGetValue(id, out go) && go != null) {
				return go.GetComponent<T>();
			}
			return null;
		}

		public void DiscardByKey(int id) {
			GameObject go;
			if (used.TryGetValue(id, out go)) {
				used.Remove(id);
				// A destroyed object is just forgotten, so it never returns to idle.
				if (go != null) {
					go.SetActive(false);
					idle.Add(go);
				}
			}
		}

		public void Discard(GameObject go) {
			if (go != null) {
				DiscardByKey(go.GetInstanceID());
			}
		}
	}
}
