// Stand-in for Unity's Coroutine, the yield instructions and AsyncOperation (EngineLoop resumes them).
using System.Collections;

namespace UnityEngine {
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_Name;
		internal object m_Wait;
		internal double m_WaitUntil;
		internal int m_YieldFrame;
		internal bool m_Done;
		internal bool m_Stopped;
		internal Coroutine m_Waiter;

		internal Coroutine() { }
	}

	// Resumes once Time.time (scaled) has advanced by seconds.
	public sealed class WaitForSeconds : YieldInstruction {
		internal float m_Seconds;

		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	/// <summary>
	/// A plain class here; Unity's derives from CustomYieldInstruction. EngineLoop recognizes it by
	/// type.
	/// </summary>
	public class WaitForSecondsRealtime {
		public float waitTime { get; set; }

		public WaitForSecondsRealtime(float time) { waitTime = time; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction {
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}
}
