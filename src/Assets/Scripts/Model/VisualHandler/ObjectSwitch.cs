/*
 * Toggles a pair of objects: obj1 is active when isOn is true and obj2 when it is false.
 */
using UnityEngine;

public class ObjectSwitch : MonoBehaviour
{
    public GameObject obj1;
    public GameObject obj2;

    [SerializeField]
    private bool isOn = true;

    public bool IsOn
    {
        get
        {
            return isOn;
        }
        // Setting the property applies the change at once; Start applies the serialized value.
        set
        {
            isOn = value;
            OnValueChanged();
        }
    }

    private void Start()
    {
        OnValueChanged();
    }

    public void OnValueChanged()
    {
        if (obj1 != null)
        {
            obj1.SetActive(isOn);
        }
        if (obj2 != null)
        {
            obj2.SetActive(!isOn);
        }
    }
}
