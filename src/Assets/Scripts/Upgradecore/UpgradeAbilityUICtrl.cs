/*
 * Holds one ability entry's UI references and data; when OnUpgradeAbilityChanged receives true it
 * raises onSelected with this component, so listeners learn which entry was chosen.
 */
using UnityEngine;
using UnityEngine.UI;
public class UpgradeAbilityUICtrl : MonoBehaviour {
    public string ability = string.Empty;
    public int abilityNumber;
    public Toggle toggle;
    public Image icon;
    public Text lvText;
    public Text toLvText;
    public bool maxlevel;
    public MonoUnityEvent onSelected = new MonoUnityEvent();

    public void OnUpgradeAbilityChanged(bool on) {
        if (on) {
            this.onSelected.Invoke(this);
        }
    }
}
