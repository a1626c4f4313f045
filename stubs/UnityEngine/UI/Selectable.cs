// Stand-in for Unity's UnityEngine.UI controls (Selectable, Button, Slider).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler {
		[SerializeField]
		bool m_Interactable = true;

		public bool interactable { get => m_Interactable; set => m_Interactable = value; }

		/// <summary>
		/// Only the flag counts here, while Unity also returns false when an enclosing CanvasGroup
		/// disallows interaction.
		/// </summary>
		public virtual bool IsInteractable() { return m_Interactable; }

		/// <summary>
		/// Empty here, while Unity's handlers update the pressed state and selection.
		/// </summary>
		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler {
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField]
		ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

		void Press() {
			if (IsActive() && IsInteractable())
				m_OnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData) { Press(); }
		public virtual void OnSubmit(BaseEventData eventData) { Press(); }
	}

	public class Slider : Selectable {
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField]
		float m_MinValue = 0f;
		[SerializeField]
		float m_MaxValue = 1f;
		[SerializeField]
		bool m_WholeNumbers;
		[SerializeField]
		protected float m_Value;
		[SerializeField]
		SliderEvent m_OnValueChanged = new SliderEvent();

		public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
		public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
		public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value); } }
		public virtual float value { get => m_Value; set => Set(value); }
		public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		public void SetValueWithoutNotify(float input) { Set(input, false); }

		void Set(float input, bool sendCallback = true) {
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_WholeNumbers)
				v = Mathf.Round(v);
			if (m_Value == v)
				return;
			m_Value = v;
			if (sendCallback)
				m_OnValueChanged.Invoke(v);
		}
	}
}
