/*
 * Makes a set of ObjectSwitch members behave like radio buttons, with only activeObject left on.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectSwitchGroup : MonoBehaviour
{
    [SerializeField]
    private ObjectSwitch activeObject;

    public List<ObjectSwitch> members = new List<ObjectSwitch>();

    private void Start()
    {
        AllUpdateUI();
    }

    /// <summary>
    /// The previous switch is turned off before the new one is turned on.
    /// </summary>
    public void SetOn(ObjectSwitch obj)
    {
        if (activeObject != null)
        {
            activeObject.IsOn = false;
        }
        activeObject = obj;
        activeObject.IsOn = true;
    }

    public void AllUpdateUI()
    {
        // Everything is switched off first, then only the active member is turned back on.
        foreach (ObjectSwitch os in members)
        {
            os.IsOn = false;
        }

        if (activeObject != null)
        {
            activeObject.IsOn = true;
        }
    }
}
