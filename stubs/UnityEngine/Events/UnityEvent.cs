// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase {
		// Listeners in the order added (the host wires a scene's persistent listeners with AddListener too).
		internal List<Delegate> m_Calls = new List<Delegate>();

		protected void AddCall(Delegate call) {
			if (call != null)
				m_Calls.Add(call);
		}

		protected void RemoveCall(Delegate call) {
			m_Calls.RemoveAll(c => c.Equals(call));
		}

		// A snapshot, so that listeners may add or remove listeners while the event runs.
		protected Delegate[] Calls() {
			return m_Calls.ToArray();
		}

		public void RemoveAllListeners() {
			m_Calls.Clear();
		}

		// For Instantiate: a copy whose listeners bound to an object that map() replaces are bound to the replacement.
		internal UnityEventBase CloneRemapped(Func<object, object> map) {
			var copy = (UnityEventBase)MemberwiseClone();
			copy.m_Calls = new List<Delegate>();
			foreach (var d in m_Calls) {
				object t = d.Target == null ? null : map(d.Target);
				copy.m_Calls.Add(t != null && !ReferenceEquals(t, d.Target) ? Delegate.CreateDelegate(d.GetType(), t, d.Method) : d);
			}
			return copy;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase {
		public UnityEvent() { }

		public void AddListener(UnityAction call) { AddCall(call); }
		public void RemoveListener(UnityAction call) { RemoveCall(call); }

		public void Invoke() {
			foreach (UnityAction call in Calls())
				call();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase {
		public UnityEvent() { }

		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }

		public void Invoke(T0 arg0) {
			foreach (UnityAction<T0> call in Calls())
				call(arg0);
		}
	}
}
