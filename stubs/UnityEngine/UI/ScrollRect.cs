// Stand-in for Unity's UnityEngine.UI.ScrollRect: keeps its normalized position (no layout), raising onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public class ScrollRect : UIBehaviour {
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField]
		RectTransform m_Content;
		[SerializeField]
		ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		Vector2 m_Velocity;
		Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

		public RectTransform content { get => m_Content; set => m_Content = value; }
		public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
		public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		public Vector2 normalizedPosition {
			get => m_NormalizedPosition;
			set {
				if (m_NormalizedPosition == value)
					return;
				m_NormalizedPosition = value;
				// Raised at once here, without moving content, while Unity moves the content and
				// raises the event in LateUpdate.
				m_OnValueChanged.Invoke(value);
			}
		}
		public float horizontalNormalizedPosition {
			get => m_NormalizedPosition.x;
			set => normalizedPosition = new Vector2(value, m_NormalizedPosition.y);
		}
		public float verticalNormalizedPosition {
			get => m_NormalizedPosition.y;
			set => normalizedPosition = new Vector2(m_NormalizedPosition.x, value);
		}
	}
}
