// Stand-in for Unity's UnityEngine.Animator: keeps parameters and state; clips that the host registers call back at their end.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine {
	public class Animator : Behaviour {
		// A clip the host registered: started by a trigger or state of that name; onEnd runs after length seconds.
		// Kept as serializable data with a UnityEvent so that Instantiate copies it with its listener retargeted.
		[Serializable]
		class Clip {
			public string name;
			public float length;
			public UnityEvent onEnd = new UnityEvent();
		}

		[SerializeField]
		List<Clip> m_Clips = new List<Clip>();
		// Runtime state: not copied by Instantiate (a clone starts fresh, as in Unity).
		[NonSerialized]
		Dictionary<string, object> m_Params;
		[NonSerialized]
		Clip m_Playing;
		[NonSerialized]
		float m_ClipTime;

		public float speed = 1f;
		public RuntimeAnimatorController runtimeAnimatorController;
		public string CurrentState { get; private set; } = "";

		public void AddClip(string name, float length, Action onEnd) {
			var clip = new Clip { name = name, length = length };
			if (onEnd != null)
				clip.onEnd.AddListener(onEnd.GetInvocationList().Length == 1
					? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), onEnd.Target, onEnd.Method)
					: () => onEnd());
			m_Clips.RemoveAll(c => c.name == name);
			m_Clips.Add(clip);
		}

		// The state or trigger becomes the current state; its clip, if registered, starts (replacing the running one).
		void Enter(string name, float normalizedTime = 0f) {
			CurrentState = name;
			var clip = m_Clips.Find(c => c.name == name);
			if (clip != null) {
				m_Playing = clip;
				m_ClipTime = clip.length * normalizedTime;
			}
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) {
			Enter(stateName, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
		}

		Dictionary<string, object> Params => m_Params ??= new Dictionary<string, object>();

		T Get<T>(string name) { return Params.TryGetValue(name, out var v) && v is T t ? t : default; }

		public void SetTrigger(string name) {
			Params[name] = true;
			Enter(name);
		}

		public void ResetTrigger(string name) { Params[name] = false; }

		public void SetBool(string name, bool value) {
			bool old = GetBool(name);
			Params[name] = value;
			if (value && !old && m_Clips.Exists(c => c.name == name))
				Enter(name);
		}

		public bool GetBool(string name) { return Get<bool>(name); }
		public void SetInteger(string name, int value) { Params[name] = value; }
		public int GetInteger(string name) { return Get<int>(name); }
		public void SetFloat(string name, float value) { Params[name] = value; }
		public float GetFloat(string name) { return Get<float>(name); }

		void OnDisable() { m_Playing = null; }

		void Update() {
			if (m_Playing == null)
				return;
			m_ClipTime += Time.deltaTime * speed;
			if (m_ClipTime < m_Playing.length)
				return;
			var clip = m_Playing;
			m_Playing = null;
			if (gameObject.activeInHierarchy)
				clip.onEnd.Invoke();
		}
	}
}
