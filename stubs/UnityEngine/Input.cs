// Stand-in for Unity's UnityEngine.Input: keys the host presses; no touches or mouse (touch input goes through the TouchScript stand-in).
using System.Collections.Generic;

namespace UnityEngine {
	public enum KeyCode {
		None = 0,
		Backspace = 8,
		Return = 13,
		Escape = 27,
		Space = 32,
	}

	public static class Input {
		static HashSet<KeyCode> s_Pressed = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_Up = new HashSet<KeyCode>();

		// Host: the key goes down during the next frame and up in the frame after.
		public static void PressKey(KeyCode key) { s_Pressed.Add(key); }

		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
		public static bool GetKey(KeyCode key) { return s_Down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
		public static int touchCount => 0;
		public static Vector3 mousePosition => Vector3.zero;

		internal static void NextFrame() {
			s_Up = s_Down;
			s_Down = s_Pressed;
			s_Pressed = new HashSet<KeyCode>();
		}

		internal static void Clear() {
			s_Pressed.Clear();
			s_Down.Clear();
			s_Up.Clear();
		}
	}
}
