// Stand-in for Unity's UnityEngine.Time: EngineLoop advances it by a fixed 1/60 s a frame (scaled by timeScale).
using System;

namespace UnityEngine {
	public static class Time {
		internal static double s_Time;
		internal static double s_Real;
		static float s_TimeScale = 1f;

		public static float time => (float)s_Time;
		public static float deltaTime { get; private set; } = EngineLoop.FrameTime;
		public static float unscaledTime => (float)s_Real;
		public static float unscaledDeltaTime => EngineLoop.FrameTime;
		/// <summary>
		/// Steps with frames here, while Unity's reads the real clock.
		/// </summary>
		public static float realtimeSinceStartup => (float)s_Real;
		public static int frameCount { get; private set; }

		public static float timeScale {
			get => s_TimeScale;
			set => s_TimeScale = Math.Max(0f, value);
		}

		internal static void Advance() {
			s_Time += (double)EngineLoop.FrameTime * s_TimeScale;
			deltaTime = EngineLoop.FrameTime * s_TimeScale;
			s_Real += EngineLoop.FrameTime;
			frameCount++;
		}

		internal static void Reset() {
			s_Time = s_Real = 0;
			s_TimeScale = 1f;
			deltaTime = EngineLoop.FrameTime;
			frameCount = 0;
		}
	}
}
