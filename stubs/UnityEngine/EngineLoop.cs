// Stand-in for Unity's player loop: the host runs it a frame at a time (60 a second); it sends the scripts' messages and runs coroutines, Invoke timers and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public static class EngineLoop {
		public const float FrameTime = 1f / 60f;
		public static bool QuitRequested;
		public static Action<string> Output = Console.WriteLine;

		const double Eps = 1e-6;
		// While above 0 (a scene being built, a clone being made) Awake/OnEnable wait; the builder then refreshes the tree.
		internal static int s_Suspend;
		static bool s_InFrame;
		static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<ScriptableObject> s_Assets = new List<ScriptableObject>();
		static readonly List<Behaviour> s_ToStart = new List<Behaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static List<Coroutine> s_EndOfFrame = new List<Coroutine>();
		static readonly List<Timer> s_Timers = new List<Timer>();
		static readonly List<(Object obj, double time)> s_DestroyQueue = new List<(Object, double)>();
		static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

		sealed class Timer {
			public MonoBehaviour owner;
			public string method;
			public double time;
			public float repeat;
			public bool cancelled;
		}

		public static void Frame() {
			s_InFrame = true;
			try {
				SceneManager.LoadPending();
				Input.NextFrame();
				StartPending();
				foreach (var go in s_Objects.ToArray()) {
					if (go.m_Destroyed || !go.activeInHierarchy)
						continue;
					foreach (var c in go.m_Components.ToArray())
						if (c is Behaviour b && b.m_Started && b.m_OnEnabled && !b.m_Destroyed)
							SendMessage(b, "Update");
				}
				StepCoroutines();
				RunTimers();
				EndOfFrame();
				RunDestroyQueue();
				s_Objects.RemoveAll(go => go.m_Destroyed);
			} finally {
				s_InFrame = false;
			}
			Time.Advance();
		}

		public static void Run(float seconds) {
			// A host step with no Unity counterpart: the seconds become whole frames, rounded up,
			// with 1e-4 of slack so float error adds no extra frame. Run(1f) gives 60 frames, and
			// Run(0.01f) gives 0.6, rounded up to 1. It stops early once Application.Quit sets
			// QuitRequested.
			int frames = (int)Math.Ceiling(seconds / (double)FrameTime - 1e-4);
			for (int i = 0; i < frames && !QuitRequested; i++)
				Frame();
		}

		/// <summary>
		/// A host step with no Unity counterpart: objects, components and assets are only flagged
		/// destroyed, so no OnDisable or OnDestroy is sent. Their coroutines, timers and queued
		/// destroys are dropped by clearing the lists, not stopped one by one.
		/// </summary>
		public static void Reset() {
			foreach (var go in s_Objects) {
				go.m_Destroyed = true;
				foreach (var c in go.m_Components)
					c.m_Destroyed = true;
			}
			s_Objects.Clear();
			foreach (var so in s_Assets)
				so.m_Destroyed = true;
			s_Assets.Clear();
			s_ToStart.Clear();
			s_Coroutines.Clear();
			s_EndOfFrame.Clear();
			s_Timers.Clear();
			s_DestroyQueue.Clear();
			s_Suspend = 0;
			SceneManager.Clear();
			Resources.Clear();
			Time.Reset();
			Input.Clear();
			QuitRequested = false;
		}

		// A prefab: inactive, out of the scene (no messages, not found), kept across scene loads; Instantiate gives a live, active copy.
		// Make it (or deactivate it) before adding components, or their Awake/OnEnable run once on the prefab itself.
		public static GameObject MakePrefab(GameObject go) {
			go.m_Prefab = true;
			go.m_DontDestroy = true;
			go.SetActive(false);
			return go;
		}

		// The application losing (true) or regaining (false) focus, as a phone sends it.
		public static void SendApplicationPause(bool paused) {
			var live = new List<Behaviour>();
			foreach (var go in SceneObjects())
				foreach (var c in go.m_Components)
					if (c is Behaviour b && b.m_OnEnabled)
						live.Add(b);
			// Losing focus: OnApplicationFocus(false), OnApplicationPause(true); regaining: OnApplicationPause(false), OnApplicationFocus(true).
			foreach (var b in live)
				if (!b.m_Destroyed)
					SendMessage(b, paused ? "OnApplicationFocus" : "OnApplicationPause", false);
			foreach (var b in live)
				if (!b.m_Destroyed)
					SendMessage(b, paused ? "OnApplicationPause" : "OnApplicationFocus", true);
		}

		internal static void Register(GameObject go) { s_Objects.Add(go); }

		internal static IEnumerable<GameObject> SceneObjects() {
			foreach (var go in s_Objects.ToArray())
				if (!go.m_Destroyed && !IsPrefab(go))
					yield return go;
		}

		static bool IsPrefab(GameObject go) { return go.transform.root.gameObject.m_Prefab; }

		// Objects (GameObjects and components) of a type: active scene ones, or all (inactive and prefabs too).
		internal static List<Object> Find(Type type, bool all) {
			var list = new List<Object>();
			foreach (var go in s_Objects) {
				if (go.m_Destroyed || (!all && (!go.activeInHierarchy || IsPrefab(go))))
					continue;
				if (type.IsInstanceOfType(go))
					list.Add(go);
				foreach (var c in go.m_Components)
					if (!c.m_Destroyed && type.IsInstanceOfType(c))
						list.Add(c);
			}
			return list;
		}

		// Messages: private or public methods found by name on the class or its bases.
		internal static MethodInfo FindMethod(Type type, string name, int paramCount) {
			for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && (paramCount < 0 || m.GetParameters().Length == paramCount))
						return m;
			return null;
		}

		static MethodInfo Message(Type type, string name, int paramCount) {
			if (!s_Methods.TryGetValue((type, name), out var m))
				s_Methods[(type, name)] = m = FindMethod(type, name, paramCount);
			return m;
		}

		internal static object SendMessage(object target, string name, params object[] args) {
			var m = Message(target.GetType(), name, args.Length);
			if (m == null)
				return null;
			try {
				return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args.Length == 0 ? null : args, null);
			} catch (Exception e) {
				Debug.LogException(e);
				return null;
			}
		}

		// Brings a component's messages in line with its state: Awake once active, OnEnable/OnDisable as it goes live or not.
		internal static void Refresh(Component c) {
			if (s_Suspend > 0 || c.m_Destroyed)
				return;
			var go = c.m_GameObject;
			if (go.activeInHierarchy && !c.m_Awoken) {
				c.m_Awoken = true;
				SendMessage(c, "Awake");
				if (c.m_Destroyed)
					return;
			}
			if (c is Behaviour b) {
				bool live = b.m_Enabled && go.activeInHierarchy;
				if (live && !b.m_OnEnabled) {
					b.m_OnEnabled = true;
					if (!b.m_Started)
						s_ToStart.Add(b);
					SendMessage(b, "OnEnable");
				} else if (!live && b.m_OnEnabled) {
					b.m_OnEnabled = false;
					SendMessage(b, "OnDisable");
				}
			}
			if (!go.activeInHierarchy && c is MonoBehaviour mb)
				StopAll(mb);
		}

		internal static void RefreshTree(GameObject go) {
			if (s_Suspend > 0 || go.m_Destroyed)
				return;
			foreach (var c in go.m_Components.ToArray())
				Refresh(c);
			foreach (var t in go.transform.m_Children.ToArray())
				RefreshTree(t.gameObject);
		}

		// After a scene's builder: every object gets its Awake/OnEnable, as when Unity loads a scene.
		internal static void RefreshAll() {
			if (s_Suspend > 0)
				return;
			foreach (var go in SceneObjects())
				if ((object)go.transform.m_Parent == null)
					RefreshTree(go);
		}

		// Also before the host's input is delivered: in Unity a new object's Start runs before any input reaches it.
		internal static void StartPending() {
			for (int pass = 0; pass < 10 && s_ToStart.Count > 0; pass++) {
				var list = s_ToStart.ToArray();
				s_ToStart.Clear();
				foreach (var b in list) {
					if (b.m_Started || b.m_Destroyed || !b.m_OnEnabled)
						continue;
					b.m_Started = true;
					if (SendMessage(b, "Start") is IEnumerator e && b is MonoBehaviour mb)
						StartCoroutine(mb, e, null);
				}
			}
		}

		// Roots not kept by DontDestroyOnLoad go (with OnDisable/OnDestroy).
		internal static void UnloadScene() {
			foreach (var go in SceneObjects())
				if ((object)go.transform.m_Parent == null && !go.m_DontDestroy)
					DestroyNow(go);
		}

		internal static void QueueDestroy(Object obj, float t) {
			if ((object)obj != null && !obj.m_Destroyed)
				s_DestroyQueue.Add((obj, Time.s_Time + t));
		}

		static void RunDestroyQueue() {
			var due = new List<Object>();
			s_DestroyQueue.RemoveAll(e => {
				if (Time.s_Time < e.time - Eps)
					return false;
				due.Add(e.obj);
				return true;
			});
			foreach (var o in due)
				DestroyNow(o);
		}

		internal static void DestroyNow(Object obj) {
			if ((object)obj == null || obj.m_Destroyed)
				return;
			switch (obj) {
			case GameObject go:
				DestroyGameObject(go);
				break;
			case Transform _:
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				break;
			case Component c:
				if (c is Behaviour b && b.m_OnEnabled) {
					b.m_OnEnabled = false;
					SendMessage(b, "OnDisable");
				}
				if (c.m_Awoken)
					SendMessage(c, "OnDestroy");
				Kill(c);
				c.m_GameObject.m_Components.Remove(c);
				break;
			default:
				obj.m_Destroyed = true;
				break;
			}
		}

		static void DestroyGameObject(GameObject go) {
			if (go.m_Dying)
				return;
			var all = new List<GameObject>();
			CollectTree(go, all);
			foreach (var g in all)
				g.m_Dying = true;
			foreach (var g in all)
				foreach (var c in g.m_Components.ToArray())
					if (c is Behaviour b && b.m_OnEnabled) {
						b.m_OnEnabled = false;
						SendMessage(b, "OnDisable");
					}
			foreach (var g in all)
				foreach (var c in g.m_Components.ToArray())
					if (c.m_Awoken && !c.m_Destroyed)
						SendMessage(c, "OnDestroy");
			foreach (var g in all) {
				foreach (var c in g.m_Components)
					Kill(c);
				g.m_Destroyed = true;
			}
			var t = go.transform;
			if ((object)t.m_Parent != null)
				t.m_Parent.m_Children.Remove(t);
		}

		static void CollectTree(GameObject go, List<GameObject> all) {
			all.Add(go);
			foreach (var t in go.transform.m_Children)
				CollectTree(t.gameObject, all);
		}

		static void Kill(Component c) {
			c.m_Destroyed = true;
			if (c is MonoBehaviour mb)
				StopAll(mb);
		}

		// Coroutines: each runs at once up to its first yield, then resumes when its wait is over (never twice in one frame).
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name) {
			if (routine == null) {
				Debug.LogError("StartCoroutine: routine is null");
				return null;
			}
			if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { m_Owner = owner, m_Routine = routine, m_Name = name };
			s_Coroutines.Add(co);
			owner.m_Coroutines.Add(co);
			Resume(co);
			return co;
		}

		internal static void Stop(Coroutine co) {
			co.m_Stopped = true;
			co.m_Owner.m_Coroutines.Remove(co);
		}

		static void StopAll(MonoBehaviour mb) {
			foreach (var co in mb.m_Coroutines.ToArray())
				Stop(co);
		}

		static void Resume(Coroutine co) {
			bool more;
			try {
				more = co.m_Routine.MoveNext();
			} catch (Exception e) {
				Debug.LogException(e);
				more = false;
			}
			if (co.m_Stopped)
				return;
			if (!more) {
				co.m_Done = true;
				co.m_Owner.m_Coroutines.Remove(co);
				var w = co.m_Waiter;
				if (w != null && !w.m_Done && !w.m_Stopped && w.m_Wait == co)
					Resume(w);
				return;
			}
			object y = co.m_Routine.Current;
			co.m_YieldFrame = s_InFrame ? Time.frameCount : Time.frameCount - 1;
			co.m_Wait = y;
			switch (y) {
			case WaitForSeconds w:
				co.m_WaitUntil = Time.s_Time + w.m_Seconds;
				break;
			case WaitForSecondsRealtime w:
				co.m_WaitUntil = Time.s_Real + w.waitTime;
				break;
			case WaitForEndOfFrame _:
				s_EndOfFrame.Add(co);
				break;
			case IEnumerator e:
				var child = StartCoroutine(co.m_Owner, e, null);
				co.m_Wait = child;
				if (child != null && !child.m_Done)
					child.m_Waiter = co;
				break;
			case Coroutine c:
				if (!c.m_Done)
					c.m_Waiter = co;
				break;
			}
		}

		static bool Ready(Coroutine co) {
			switch (co.m_Wait) {
			case WaitForSeconds _:
				return Time.s_Time >= co.m_WaitUntil - Eps;
			case WaitForSecondsRealtime _:
				return Time.s_Real >= co.m_WaitUntil - Eps;
			case WaitForEndOfFrame _:
				return false;
			case Coroutine c:
				return c.m_Done;
			case AsyncOperation op:
				return op.isDone;
			default:
				return true;
			}
		}

		static void StepCoroutines() {
			int frame = Time.frameCount;
			foreach (var co in s_Coroutines.ToArray())
				if (!co.m_Done && !co.m_Stopped && co.m_YieldFrame < frame && Ready(co))
					Resume(co);
			s_Coroutines.RemoveAll(co => co.m_Done || co.m_Stopped);
		}

		static void EndOfFrame() {
			var list = s_EndOfFrame;
			s_EndOfFrame = new List<Coroutine>();
			foreach (var co in list)
				if (!co.m_Done && !co.m_Stopped && co.m_Wait is WaitForEndOfFrame)
					Resume(co);
		}

		// Invoke/InvokeRepeating: scaled time; they go on while the object is inactive (as in Unity), not once it is destroyed.
		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) {
			s_Timers.Add(new Timer { owner = owner, method = method, time = Time.s_Time + time, repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method) {
			foreach (var t in s_Timers)
				if (t.owner == owner && (method == null || t.method == method))
					t.cancelled = true;
			s_Timers.RemoveAll(t => t.cancelled);
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method) {
			return s_Timers.Exists(t => !t.cancelled && ReferenceEquals(t.owner, owner) && (method == null || t.method == method));
		}

		static void RunTimers() {
			foreach (var t in s_Timers.ToArray()) {
				if (t.cancelled)
					continue;
				if (t.owner.m_Destroyed) {
					t.cancelled = true;
					continue;
				}
				if (Time.s_Time < t.time - Eps)
					continue;
				if (t.repeat < 0)
					t.cancelled = true;
				else
					t.time += t.repeat;
				if (Message(t.owner.GetType(), t.method, 0) == null)
					Debug.LogError("Trying to Invoke method: " + t.owner.GetType().Name + "." + t.method + " couldn't be called.");
				else
					SendMessage(t.owner, t.method);
			}
			s_Timers.RemoveAll(t => t.cancelled);
		}
	}
}
