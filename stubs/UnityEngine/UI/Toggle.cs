// Stand-in for Unity's UnityEngine.UI.Toggle and ToggleGroup.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler {
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		/// <summary>
		/// Never shown or hidden here, while Unity fades this graphic in or out as isOn changes.
		/// </summary>
		public Graphic graphic;
		[SerializeField]
		ToggleGroup m_Group;
		[SerializeField]
		bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public ToggleGroup group {
			get => m_Group;
			set { SetToggleGroup(value); }
		}

		public bool isOn { get => m_IsOn; set => Set(value); }

		public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

		void OnEnable() { SetToggleGroup(m_Group); }

		void OnDisable() {
			if (m_Group != null)
				m_Group.UnregisterToggle(this);
		}

		void SetToggleGroup(ToggleGroup newGroup) {
			if (m_Group != null)
				m_Group.UnregisterToggle(this);
			m_Group = newGroup;
			if (newGroup != null && IsActive())
				newGroup.RegisterToggle(this);
			if (newGroup != null && m_IsOn && IsActive())
				newGroup.NotifyToggleOn(this);
		}

		void Set(bool value, bool sendCallback = true) {
			if (m_IsOn == value)
				return;
			m_IsOn = value;
			// In a group that can't be all off, the last toggle that is on stays on.
			if (m_Group != null && m_Group.IsActive() && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))) {
				m_IsOn = true;
				m_Group.NotifyToggleOn(this, sendCallback);
			}
			if (sendCallback)
				onValueChanged.Invoke(m_IsOn);
		}

		void InternalToggle() {
			if (IsActive() && IsInteractable())
				isOn = !isOn;
		}

		public virtual void OnPointerClick(PointerEventData eventData) { InternalToggle(); }
		public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
	}

	public class ToggleGroup : UIBehaviour {
		[SerializeField]
		bool m_AllowSwitchOff;
		[NonSerialized]
		List<Toggle> m_TogglesList;

		List<Toggle> m_Toggles => m_TogglesList ??= new List<Toggle>();

		public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

		void Start() { EnsureValidState(); }

		/// <summary>
		/// No membership check here, while Unity throws an ArgumentException for a toggle that
		/// isn't in the group.
		/// </summary>
		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true) {
			foreach (var t in m_Toggles.ToArray()) {
				if (t == toggle)
					continue;
				if (sendCallback)
					t.isOn = false;
				else
					t.SetIsOnWithoutNotify(false);
			}
		}

		public void RegisterToggle(Toggle toggle) {
			if (!m_Toggles.Contains(toggle))
				m_Toggles.Add(toggle);
		}

		public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

		public bool AnyTogglesOn() { return m_Toggles.Exists(t => t.isOn); }

		public void SetAllTogglesOff(bool sendCallback = true) {
			bool old = m_AllowSwitchOff;
			m_AllowSwitchOff = true;
			foreach (var t in m_Toggles.ToArray()) {
				if (sendCallback)
					t.isOn = false;
				else
					t.SetIsOnWithoutNotify(false);
			}
			m_AllowSwitchOff = old;
		}

		// Not allowed all off: the first toggle goes on; several on: only the first stays on.
		public void EnsureValidState() {
			if (!m_AllowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
				m_Toggles[0].isOn = true;
			var on = m_Toggles.Find(t => t.isOn);
			if (on != null)
				NotifyToggleOn(on);
		}
	}
}
