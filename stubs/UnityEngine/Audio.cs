// Stand-in for Unity's UnityEngine.AudioSource: keeps its settings and play position; nothing is heard.
namespace UnityEngine {
	public class AudioSource : Behaviour {
		public AudioClip clip;
		public bool mute;
		public bool loop;
		float m_Volume = 1f;
		float m_Time;
		bool m_Playing;
		bool m_Paused;

		public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
		public float time { get => clip == null ? 0f : m_Time; set => m_Time = Mathf.Max(0f, value); }
		public bool isPlaying => m_Playing && !m_Paused;

		public void Play() {
			if (clip == null)
				return;
			m_Time = 0f;
			m_Playing = true;
			m_Paused = false;
		}

		public void Pause() { m_Paused = m_Playing; }
		public void UnPause() { m_Paused = false; }

		public void Stop() {
			m_Playing = m_Paused = false;
			m_Time = 0f;
		}

		// Sound plays in real time (timeScale doesn't slow it); a clip that doesn't loop stops at its end.
		void Update() {
			if (!isPlaying || clip == null)
				return;
			m_Time += EngineLoop.FrameTime;
			if (m_Time < clip.length)
				return;
			if (loop && clip.length > 0f)
				m_Time %= clip.length;
			else
				Stop();
		}
	}
}
