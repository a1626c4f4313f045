/*
 * While enabled, listens for touch-begin events from TouchScript's manager. For each touch inside
 * validField, it raycasts in 2D against targetLayer and forwards the press to the PressReceiver it
 * hits.
 */
using TouchScript;
using UnityEngine;

public class PressBehaviour : MonoBehaviour
{
    public LayerMask targetLayer;

    [SerializeField]
    private BoxCollider2D validField;

    private ITouchManager touchMgr;

    private void OnEnable()
    {
        touchMgr = TouchManager.Instance;
        touchMgr.TouchesBegan += OnTouchEvent;
    }

    private void OnDisable()
    {
        if (touchMgr != null)
        {
            touchMgr.TouchesBegan -= OnTouchEvent;
        }
    }

    private void OnTouchEvent(object sender, TouchEventArgs e)
    {
        foreach (var t in e.Touches)
        {
            Vector3 worldpos = Camera.main.ScreenToWorldPoint(t.Position);
            // Touches outside the valid field are ignored before any raycast is made.
            if (CheckInRange(worldpos))
            {
                Ray shot = Camera.main.ScreenPointToRay(new Vector3(t.Position.x, t.Position.y, Camera.main.nearClipPlane));
                RaycastHit2D hit = Physics2D.GetRayIntersection(shot, float.PositiveInfinity, targetLayer);
                PressReceiver dest = hit.transform != null ? hit.transform.GetComponent<PressReceiver>() : null;
                if (dest != null)
                {
                    dest.PressInvoke(sender, t.Position);
                    // Only the first receiver hit is notified for the whole event; any remaining
                    // touches are skipped.
                    break;
                }
            }
        }
    }

    private bool CheckInRange(Vector3 worldPos)
    {
        return validField.OverlapPoint(worldPos);
    }
}
