// Stand-in for TouchScript.Gestures (Gesture, PanGesture, ReleaseGesture); TouchManager binds a touch to the gestures whose collider it starts on.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TouchScript.Gestures {
	public class GestureStateChangeEventArgs : EventArgs {
		public Gesture.GestureState State { get; private set; }
		public Gesture.GestureState PreviousState { get; private set; }

		public GestureStateChangeEventArgs(Gesture.GestureState state, Gesture.GestureState previousState) {
			State = state;
			PreviousState = previousState;
		}
	}

	public abstract class Gesture : MonoBehaviour {
		public enum GestureState { Possible, Began, Changed, Ended, Cancelled, Failed }

		static readonly List<Gesture> enabledGestures = new List<Gesture>();

		public event EventHandler<GestureStateChangeEventArgs> StateChanged;

		public GestureState State { get; private set; }

		ITouch touch;

		public Vector2 ScreenPosition {
			get { return touch != null ? touch.Position : TouchManager.INVALID_POSITION; }
		}

		protected void OnEnable() {
			enabledGestures.Add(this);
		}

		protected void OnDisable() {
			enabledGestures.Remove(this);
			touch = null;
			State = GestureState.Possible;
		}

		void SetState(GestureState state) {
			GestureState previous = State;
			State = state;
			if (StateChanged != null) {
				StateChanged(this, new GestureStateChangeEventArgs(state, previous));
			}
		}

		static List<Gesture> Bound(ITouch t) {
			enabledGestures.RemoveAll(g => g == null);
			return enabledGestures.FindAll(g => g.touch == t);
		}

		/// <summary>
		/// Binding here needs Camera.main and a Collider2D under the touch point, while TouchScript
		/// hit-tests through its touch layers instead.
		/// </summary>
		internal static void Bind(ITouch t) {
			Camera cam = Camera.main;
			if (cam == null) return;
			Vector2 world = cam.ScreenToWorldPoint(t.Position);
			foreach (Gesture g in Bound(null)) {
				Collider2D c = g.GetComponent<Collider2D>();
				if (c != null && c.OverlapPoint(world)) {
					g.touch = t;
				}
			}
		}

		/// <summary>
		/// Any move of a bound touch starts a pan here, with no movement threshold like the one
		/// TouchScript's PanGesture has, and only pans react to moves.
		/// </summary>
		internal static void Move(ITouch t) {
			foreach (Gesture g in Bound(t)) {
				if (g is PanGesture) {
					g.SetState(g.State == GestureState.Possible ? GestureState.Began : GestureState.Changed);
				}
			}
		}

		// Pans end first (ScreenPosition is then invalid); a ReleaseGesture whose object panned was failed by the pan, as in TouchScript.
		internal static void End(ITouch t) {
			List<Gesture> bound = Bound(t);
			List<GameObject> panned = new List<GameObject>();
			foreach (Gesture g in bound) {
				g.touch = null;
				if (g is PanGesture && g.State != GestureState.Possible) {
					panned.Add(g.gameObject);
					g.SetState(GestureState.Ended);
					g.State = GestureState.Possible;
				}
			}
			foreach (Gesture g in bound) {
				ReleaseGesture r = g as ReleaseGesture;
				if (r != null && !panned.Contains(g.gameObject)) r.Release();
			}
		}
	}

	public class PanGesture : Gesture {
	}

	public class ReleaseGesture : Gesture {
		public event EventHandler<EventArgs> Released;

		internal void Release() {
			if (Released != null) Released(this, EventArgs.Empty);
		}
	}
}
