// Stand-in for Unity's UnityEngine.Debug: lines go to EngineLoop.Output (warnings "W: ", errors "E: ").
using System;

namespace UnityEngine {
	public static class Debug {
		static void Write(string line) { EngineLoop.Output?.Invoke(line); }
		static string Text(object message) { return message == null ? "Null" : message.ToString(); }

		public static void Log(object message) { Write(Text(message)); }
		public static void LogWarning(object message) { Write("W: " + Text(message)); }
		public static void LogError(object message) { Write("E: " + Text(message)); }
		public static void LogException(Exception exception) { Write("E: " + exception); }
	}
}
