/*
 * Shows or hides effectObj depending on whether this element's world-space rectangle overlaps the
 * mask rectangle, which serves as an in-view test for items in a scroll list.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActiveByRect : MonoBehaviour
{
    public RectTransform maskRect;
    public GameObject effectObj;

    RectTransform myRect;

    // Use this for initialization
    void Start()
    {
        myRect = transform as RectTransform;
    }

    public void ActiveObjectByInRect()
    {
        if (effectObj != null)
        {
            effectObj.SetActive(IsOverlap());
        }
    }
    /// <summary>
    /// Returns true when either rectangle is missing, including before Start has cached myRect, so
    /// the effect stays visible by default.
    /// </summary>
    public bool IsOverlap()
    {
        if(maskRect != null && myRect!= null)
        {
            Vector3[] fourCorners = new Vector3[4];
            Rect maskWorldRect = GetWorldRect(maskRect, fourCorners);
            Rect myWorldRect = GetWorldRect(myRect, fourCorners);
            return maskWorldRect.Overlaps(myWorldRect);
        }
        return true;
    }

    /// <summary>
    /// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so the rect starts at
    /// the bottom-left corner, takes its width from the top edge and its height from the left edge;
    /// one array serves both calls.
    /// </summary>
    Rect GetWorldRect(RectTransform recttrans, Vector3[] fourcorners)
    {
        recttrans.GetWorldCorners(fourcorners);
        return new Rect(
            fourcorners[0].x,
            fourcorners[0].y,
            fourcorners[2].x - fourcorners[1].x,
            fourcorners[1].y - fourcorners[0].y);
    }

}
