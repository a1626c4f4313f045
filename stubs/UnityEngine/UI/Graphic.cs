// Stand-in for Unity's UnityEngine.UI graphics (Graphic, Text, Image, RawImage): they keep their values, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public abstract class Graphic : UIBehaviour {
		[SerializeField]
		protected Color m_Color = Color.white;
		public bool raycastTarget = true;

		public virtual Color color { get => m_Color; set => m_Color = value; }
		public RectTransform rectTransform => transform as RectTransform;
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic {
		[SerializeField]
		protected string m_Text = "";
		[SerializeField]
		Font m_Font;
		[SerializeField]
		int m_FontSize = 14;

		public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
		public Font font { get => m_Font; set => m_Font = value; }
		public int fontSize { get => m_FontSize; set => m_FontSize = value; }
	}

	public class Image : MaskableGraphic {
		[SerializeField]
		Sprite m_Sprite;
		[SerializeField]
		float m_FillAmount = 1f;

		public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }

		// The sprite's pixel size; a blank placeholder sprite without a size leaves the rect as it is.
		public void SetNativeSize() {
			if (m_Sprite != null && rectTransform != null && m_Sprite.rect.width > 0 && m_Sprite.rect.height > 0)
				rectTransform.sizeDelta = new Vector2(m_Sprite.rect.width, m_Sprite.rect.height);
		}
	}

	public class RawImage : MaskableGraphic {
		[SerializeField]
		Texture m_Texture;
		[SerializeField]
		Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture { get => m_Texture; set => m_Texture = value; }
		public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }
	}
}
