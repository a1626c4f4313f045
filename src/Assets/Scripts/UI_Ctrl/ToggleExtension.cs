/*
 * Hides the HideImageInOn image while the sibling Toggle is on and shows it while the toggle is
 * off.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleExtension : MonoBehaviour
{
    public Image HideImageInOn;

    // Start is called before the first frame update
    void Start()
    {
        Toggle toggle = this.GetComponent<Toggle>();
        toggle.onValueChanged.AddListener((bool value) => { this.OnValueChanged(value); });
        // Applies the current state once, since onValueChanged only fires on later changes.
        this.OnValueChanged(toggle.isOn);
    }

    public void OnValueChanged(bool ison) {
        if(this.HideImageInOn != null) {
            this.HideImageInOn.enabled = !ison;
        }
    }
}
