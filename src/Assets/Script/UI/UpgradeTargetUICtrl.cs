/*
 * Represents one upgrade target that can be picked only when its weapon is unlocked (the gate
 * always is) and raises onSelected when its toggle turns on.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeTargetUICtrl : MonoBehaviour {
	public string target;

	public Toggle toggle;

	public GameObject lockIcon;

	public Image icon;

	public MonoUnityEvent onSelected = new MonoUnityEvent();

	public void UpdateUnlockStatus() {
		GameData gData = MonoSingleton<GameData>.Instance;
		bool unlock = (target == "gatehp" || gData.IsWeaponUnlock(target));
		toggle.interactable = unlock;
		lockIcon.SetActive(!unlock);
	}

	public void OnUpgradeTargetChanged(bool on) {
		if (on) {
			onSelected.Invoke(this);
		}
	}
}
