/*
 * Focus hides every object in otherContent, shows this tab's content and, when a switch group is
 * set, makes this GameObject's ObjectSwitch the group's active one.
 */
using System.Collections.Generic;
using UnityEngine;
[RequireComponent(typeof(ObjectSwitch))]
public class TabUICtrl : MonoBehaviour {
    [SerializeField]
    private GameObject myContent;
    [SerializeField]
    private List<GameObject> otherContent;
    [SerializeField]
    private ObjectSwitchGroup switchGroup;
    public void Focus() {
        foreach(var obj in this.otherContent) {
            obj.SetActive(false);
        }
        myContent.SetActive(true);
        if(this.switchGroup != null) {
            this.switchGroup.SetOn(this.GetComponent<ObjectSwitch>());
        }
    }
}
