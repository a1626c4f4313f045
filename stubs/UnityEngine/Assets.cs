// Stand-in for Unity's asset types (TextAsset, Texture, Texture2D, Sprite, Font, AudioClip, RuntimeAnimatorController): data only, nothing is drawn or heard.
using System.IO;
using System.Text;

namespace UnityEngine {
	public class TextAsset : Object {
		string m_Text;
		byte[] m_Bytes;
		readonly string m_Path;

		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Text = text; }
		internal TextAsset(string name, string path) { this.name = name; m_Path = path; }

		public string text => m_Text ??= File.ReadAllText(m_Path);
		public byte[] bytes => m_Bytes ??= m_Path != null ? File.ReadAllBytes(m_Path) : Encoding.UTF8.GetBytes(m_Text);

		public override string ToString() { return text; }
	}

	public class Texture : Object {
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
		}
	}

	public sealed class Sprite : Object {
		Texture2D m_Texture;
		Rect m_Rect;
		Vector2 m_Pivot;
		float m_PixelsPerUnit;

		Sprite() { }

		public Texture2D texture => m_Texture;
		public Rect rect => m_Rect;
		public Vector2 pivot => m_Pivot;
		public float pixelsPerUnit => m_PixelsPerUnit;

		// In world units around the pivot (z size 0.2, as Unity gives for sprites).
		public Bounds bounds {
			get {
				float w = m_Rect.width / m_PixelsPerUnit, h = m_Rect.height / m_PixelsPerUnit;
				var center = new Vector3(w / 2f - m_Pivot.x / m_PixelsPerUnit, h / 2f - m_Pivot.y / m_PixelsPerUnit, 0f);
				return new Bounds(center, new Vector3(w, h, 0.2f));
			}
		}

		// pivot is relative (0..1) as in Unity; the sprite keeps it in pixels.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) {
			return new Sprite {
				m_Texture = texture,
				m_Rect = rect,
				m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
				m_PixelsPerUnit = pixelsPerUnit,
			};
		}

		// Host: a blank sprite of that many pixels (100 pixels = 1 world unit), pivot in the middle.
		public static Sprite Blank(string name, int width = 100, int height = 100) {
			var s = Create(new Texture2D(width, height) { name = name }, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
			s.name = name;
			return s;
		}
	}

	public class Font : Object {
		public Font() { }
		public Font(string name) { this.name = name; }
	}

	public sealed class AudioClip : Object {
		public float length { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
			return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
		}
	}

	public class RuntimeAnimatorController : Object { }
}
