// Stand-in for TouchScript's TouchManager, ITouchManager, ITouch and TouchEventArgs (TouchScript package not available here); the host's touches feed it.
using System;
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Gestures;

namespace TouchScript {
	public interface ITouch {
		Vector2 Position { get; }
	}

	public interface ITouchManager {
		event EventHandler<TouchEventArgs> TouchesBegan;
		event EventHandler<TouchEventArgs> TouchesEnded;
		event EventHandler<TouchEventArgs> TouchesCancelled;
		IList<ITouch> ActiveTouches { get; }
	}

	public class TouchEventArgs : EventArgs {
		public IList<ITouch> Touches { get; private set; }

		public TouchEventArgs(IList<ITouch> touches) {
			Touches = touches;
		}
	}

	internal sealed class TouchPoint : ITouch {
		public Vector2 Position { get; set; }
	}

	public sealed class TouchManager : ITouchManager {
		public static readonly Vector2 INVALID_POSITION = new Vector2(float.NaN, float.NaN);

		static readonly TouchManager instance = new TouchManager();
		public static ITouchManager Instance { get { return instance; } }

		public event EventHandler<TouchEventArgs> TouchesBegan;
		public event EventHandler<TouchEventArgs> TouchesEnded;
		public event EventHandler<TouchEventArgs> TouchesCancelled;

		readonly List<ITouch> touches = new List<ITouch>();

		// A copy, as TouchScript gives: clearing it changes nothing here.
		public IList<ITouch> ActiveTouches { get { return new List<ITouch>(touches); } }

		public static ITouch BeginTouch(Vector2 screenPos) {
			EngineLoop.StartPending();
			TouchPoint t = new TouchPoint { Position = screenPos };
			instance.touches.Add(t);
			Gesture.Bind(t);
			Raise(instance.TouchesBegan, t);
			return t;
		}

		public static void MoveTouch(ITouch t, Vector2 screenPos) {
			EngineLoop.StartPending();
			((TouchPoint)t).Position = screenPos;
			Gesture.Move(t);
		}

		public static void EndTouch(ITouch t) {
			EngineLoop.StartPending();
			if (!instance.touches.Remove(t)) return;
			Raise(instance.TouchesEnded, t);
			Gesture.End(t);
		}

		// Handlers of objects destroyed without OnDisable (EngineLoop.Reset) are skipped; a handler that throws is logged, as Unity does, and the touch goes on.
		static void Raise(EventHandler<TouchEventArgs> handler, ITouch t) {
			if (handler == null) return;
			foreach (EventHandler<TouchEventArgs> h in handler.GetInvocationList()) {
				UnityEngine.Object o = h.Target as UnityEngine.Object;
				if (h.Target is UnityEngine.Object && o == null) continue;
				try {
					h(instance, new TouchEventArgs(new List<ITouch> { t }));
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}
	}
}
