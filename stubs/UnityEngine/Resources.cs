// Stand-in for Unity's UnityEngine.Resources: files under RootPath (text, blank art placeholders) and prefabs the host registered.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
	public static class Resources {
		public static string RootPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<(string, Type), Object> s_Loaded = new Dictionary<(string, Type), Object>();

		// Host: Load(path) gives this object (a prefab made with EngineLoop.MakePrefab, or any asset).
		public static void RegisterPrefab(string path, Object prefab) { s_Registered[Norm(path)] = prefab; }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		// A registered object, else an asset made from the file RootPath/path.* (same asset for the same file), else null.
		public static Object Load(string path, Type systemTypeInstance) {
			path = Norm(path);
			if (s_Registered.TryGetValue(path, out var o) && o && systemTypeInstance.IsInstanceOfType(o))
				return o;
			string file = FindFile(path);
			if (file == null)
				return null;
			var key = (file, systemTypeInstance);
			if (!s_Loaded.TryGetValue(key, out var asset)) {
				asset = Make(file, systemTypeInstance);
				if ((object)asset != null) {
					asset.name = Path.GetFileNameWithoutExtension(file);
					s_Loaded[key] = asset;
				}
			}
			return asset;
		}

		public static T[] LoadAll<T>(string path) where T : Object {
			var list = new List<T>();
			string dir = FindDir(Norm(path));
			if (dir != null) {
				var files = Directory.GetFiles(dir);
				Array.Sort(files, StringComparer.Ordinal);
				foreach (var f in files)
					if (!f.EndsWith(".meta") && Load(Norm(path) + "/" + Path.GetFileNameWithoutExtension(f), typeof(T)) is T t)
						list.Add(t);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Nothing is unloaded here and the operation is done at once, while Unity frees
		/// unreferenced assets over later frames.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }

		// Every object of the type, inactive ones and prefabs included.
		public static Object[] FindObjectsOfTypeAll(Type type) {
			var list = EngineLoop.Find(type, true);
			foreach (var a in s_Loaded.Values)
				if (type.IsInstanceOfType(a))
					list.Add(a);
			return list.ToArray();
		}

		internal static void Clear() {
			s_Registered.Clear();
			s_Loaded.Clear();
		}

		// Art comes as blank placeholders: a .png's size is read from its header (else 0x0), a sound lasts 1 s.
		static Object Make(string file, Type type) {
			if (type == typeof(TextAsset))
				return new TextAsset(Path.GetFileNameWithoutExtension(file), file);
			if (type == typeof(Sprite)) {
				var tex = Texture(file);
				return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
			}
			if (type == typeof(Texture) || type == typeof(Texture2D))
				return Texture(file);
			if (type == typeof(AudioClip))
				return AudioClip.Create("", 44100, 1, 44100, false);
			if (type == typeof(Font))
				return new Font();
			if (type == typeof(RuntimeAnimatorController))
				return new RuntimeAnimatorController();
			Object asset;
			switch (Path.GetExtension(file).ToLowerInvariant()) {
			case ".controller":
			case ".overridecontroller":
				asset = new RuntimeAnimatorController();
				break;
			case ".png":
			case ".jpg":
			case ".jpeg":
			case ".psd":
			case ".tga":
				asset = Texture(file);
				break;
			case ".ogg":
			case ".wav":
			case ".mp3":
				asset = AudioClip.Create("", 44100, 1, 44100, false);
				break;
			case ".ttf":
			case ".otf":
				asset = new Font();
				break;
			default:
				asset = new TextAsset(Path.GetFileNameWithoutExtension(file), file);
				break;
			}
			return type.IsInstanceOfType(asset) ? asset : null;
		}

		static Texture2D Texture(string file) {
			int w = 0, h = 0;
			var head = new byte[24];
			using (var s = File.OpenRead(file))
				if (s.Read(head, 0, 24) == 24 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G') {
					w = head[16] << 24 | head[17] << 16 | head[18] << 8 | head[19];
					h = head[20] << 24 | head[21] << 16 | head[22] << 8 | head[23];
				}
			return new Texture2D(w, h) { name = Path.GetFileNameWithoutExtension(file) };
		}

		static string Norm(string path) { return path.Replace('\\', '/').Trim().Trim('/'); }

		// Folders and files are matched ignoring case, as on the platforms Unity ships to.
		static string FindDir(string path) {
			string dir = RootPath;
			if (path.Length == 0)
				return Directory.Exists(dir) ? dir : null;
			foreach (var part in path.Split('/')) {
				if (!Directory.Exists(dir))
					return null;
				string next = Path.Combine(dir, part);
				if (!Directory.Exists(next))
					next = Array.Find(Directory.GetDirectories(dir), d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
				if (next == null)
					return null;
				dir = next;
			}
			return dir;
		}

		static string FindFile(string path) {
			int slash = path.LastIndexOf('/');
			string dir = FindDir(slash < 0 ? "" : path.Substring(0, slash)), name = path.Substring(slash + 1);
			if (dir == null)
				return null;
			var files = Directory.GetFiles(dir);
			Array.Sort(files, StringComparer.Ordinal);
			return Array.Find(files, f => !f.EndsWith(".meta") && string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
		}
	}
}
