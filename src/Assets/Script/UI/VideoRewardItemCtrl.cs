/*
 * One reward choice: Initial sets its toggle, stores a count shown as "X n" and activates it; Off
 * hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class VideoRewardItemCtrl : MonoBehaviour {
	[SerializeField]
	Toggle toggle;
	[SerializeField]
	Text numberText;
	[ReadOnly]
	public int number;

	public void Off() {
		gameObject.SetActive(false);
	}

	public void Initial(bool defaultOn,int n) {
		toggle.isOn = defaultOn;
		number = n;
		numberText.text = "X " + number.ToString();
		gameObject.SetActive(true);
	}

}
