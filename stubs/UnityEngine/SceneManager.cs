// Stand-in for Unity's UnityEngine.SceneManagement: scenes are builders that the host registers by name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement {
	public struct Scene {
		internal string m_Name;

		public string name => m_Name;
	}

	public static class SceneManager {
		static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		static readonly List<(string name, AsyncOperation op)> s_Pending = new List<(string, AsyncOperation)>();
		static string s_Active = "";

		public static void RegisterScene(string name, Action build) { s_Scenes[name] = build; }

		public static Scene GetActiveScene() { return new Scene { m_Name = s_Active }; }

		// Loads at once: the old scene's objects go (except DontDestroyOnLoad ones), then the builder makes the new one.
		public static void LoadScene(string sceneName) {
			if (!s_Scenes.TryGetValue(sceneName, out var build)) {
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			EngineLoop.UnloadScene();
			s_Active = sceneName;
			EngineLoop.s_Suspend++;
			try {
				build();
			} finally {
				EngineLoop.s_Suspend--;
			}
			EngineLoop.RefreshAll();
		}

		// The load happens at the start of a later frame, once allowSceneActivation is true; until then progress is 0.9.
		public static AsyncOperation LoadSceneAsync(string sceneName) {
			if (!s_Scenes.ContainsKey(sceneName)) {
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			var op = new AsyncOperation { progress = 0.9f };
			s_Pending.Add((sceneName, op));
			return op;
		}

		internal static void LoadPending() {
			while (s_Pending.Count > 0 && s_Pending[0].op.allowSceneActivation) {
				var (name, op) = s_Pending[0];
				s_Pending.RemoveAt(0);
				LoadScene(name);
				op.progress = 1f;
				op.isDone = true;
			}
		}

		internal static void Clear() {
			s_Scenes.Clear();
			s_Pending.Clear();
			s_Active = "";
		}
	}
}
