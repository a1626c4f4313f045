/*
 * Keeps only the child whose name matches activeObject active. Start hides every child first, and
 * later switches hide the old match before showing the new one.
 */
using UnityEngine;

public class ObjectChildSwitch : MonoBehaviour
{
    public string activeObject;

    private void Start()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
        SetActiveObject(activeObject);
    }

    public GameObject GetActiveObject()
    {
        // FindChild looks up the name under this transform; no match returns null.
        Transform t = transform.FindChild(activeObject);
        if (t == null)
        {
            return null;
        }
        return t.gameObject;
    }

    public void SetActiveObject(string name)
    {
        GameObject act = GetActiveObject();
        if (act != null)
        {
            act.SetActive(false);
        }

        // An unmatched name leaves every child hidden.
        activeObject = name;

        act = GetActiveObject();
        if (act != null)
        {
            act.SetActive(true);
        }
    }
}
