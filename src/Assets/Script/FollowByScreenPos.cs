using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// follow other camera
/// </summary>
public class FollowByScreenPos : MonoBehaviour
{
    public Camera selfCamera;
    public Camera objCam;
    public Transform obj;
    public bool alwaysUpdate;

    void Start ()
    {
        UpdatePos();
        if (alwaysUpdate)
        {
            StartCoroutine(KeepUpdatePos());
        }
        else
        {
            // With no continuous update, one placement is done and the component disables itself.
            enabled = false;
        }
    }

    /// <summary>
    /// Update this pos by Obj pos on screen. it will keeping your overlay distance even if camera moved
    /// </summary>
    public void UpdatePos()
    {
        if (obj != null && objCam != null && selfCamera != null)
        {
            var screenpos = objCam.WorldToScreenPoint(obj.position);
            // The z of the screen point is its depth from objCam, so the follower sits at the same
            // depth in front of selfCamera.
            transform.position = selfCamera.ScreenToWorldPoint(screenpos);
        }
    }

    public IEnumerator KeepUpdatePos()
    {
        // The loop ends once alwaysUpdate is cleared. Setting it again does not restart it.
        while (alwaysUpdate)
        {
            UpdatePos();
            yield return new WaitForSeconds(0.1f);
        }
    }
}
