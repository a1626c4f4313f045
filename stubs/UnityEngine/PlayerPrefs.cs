// Stand-in for Unity's UnityEngine.PlayerPrefs: kept in playerprefs.txt in the data folder, written at every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine {
	public static class PlayerPrefs {
		static Dictionary<string, object> s_Values;
		static string s_File;

		static Dictionary<string, object> Values {
			get {
				if (s_Values == null)
					_ = Application.persistentDataPath;
				return s_Values;
			}
		}

		public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }

		public static void DeleteKey(string key) {
			if (Values.Remove(key))
				Save();
		}

		public static void DeleteAll() {
			Values.Clear();
			Save();
		}

		static void Set(string key, object value) {
			Values[key] = value;
			// Every Set writes the whole file here, while Unity keeps changes in memory until Save
			// or application quit.
			Save();
		}

		// One line a key: type (i, f, s), key, value; tabs, newlines and backslashes escaped. Written to a temporary file, then moved.
		public static void Save() {
			var sb = new StringBuilder();
			foreach (var kv in Values) {
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string value = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(value)).Append('\n');
			}
			string tmp = s_File + ".tmp";
			File.WriteAllText(tmp, sb.ToString());
			File.Move(tmp, s_File, true);
		}

		internal static void Load(string file) {
			s_File = file;
			s_Values = new Dictionary<string, object>();
			if (!File.Exists(file))
				return;
			foreach (var line in File.ReadAllLines(file)) {
				var parts = line.Split('\t');
				if (parts.Length != 3)
					continue;
				string key = Unescape(parts[1]), value = Unescape(parts[2]);
				if (parts[0] == "i" && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
					s_Values[key] = i;
				else if (parts[0] == "f" && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
					s_Values[key] = f;
				else if (parts[0] == "s")
					s_Values[key] = value;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		static string Unescape(string s) {
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length) {
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				} else {
					sb.Append(c);
				}
			}
			return sb.ToString();
		}
	}
}
