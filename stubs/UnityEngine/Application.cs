// Stand-in for Unity's UnityEngine.Application and SystemLanguage: a real data folder (settable), Quit ends the host's loop.
using System;
using System.IO;

namespace UnityEngine {
	public enum SystemLanguage {
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
	}

	public static class Application {
		static string s_DataPath;

		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static int targetFrameRate { get; set; } = -1;

		// GAME_DATA_DIR if set, else the user's local application data folder "GateDefence".
		public static string persistentDataPath {
			get {
				if (s_DataPath == null) {
					string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
					SetDataPath(string.IsNullOrEmpty(dir) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GateDefence") : dir);
				}
				return s_DataPath;
			}
		}

		// Host: the data folder (created); PlayerPrefs are (re)loaded from its playerprefs.txt.
		public static void SetDataPath(string dir) {
			s_DataPath = Path.GetFullPath(dir);
			Directory.CreateDirectory(s_DataPath);
			PlayerPrefs.Load(Path.Combine(s_DataPath, "playerprefs.txt"));
		}

		public static void Quit() { EngineLoop.QuitRequested = true; }
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
	}
}
