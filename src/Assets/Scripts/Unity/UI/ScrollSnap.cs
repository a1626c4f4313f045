/*
 * Pages a horizontal ScrollRect. count is the number of page steps, so page i sits at normalized
 * position i / count and valid indices run from 0 to count. Ending a drag inside the range
 * animates to a page chosen from position and release velocity, while SnapByDiff and SetToIndex
 * move by index. Every finished move reports its index through onEndSnap, and starting a drag
 * stops a running snap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[RequireComponent(typeof(ScrollRect))]
public class ScrollSnap : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    ScrollRect scrollRect;
    Coroutine snapCoroutine;
    public int count = 1;
    public float duration = 1;
    public float velocity = 500;
    public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
    public UnityEvent onBeginDrag = new UnityEvent();
    public IntUnityEvent onEndSnap = new IntUnityEvent();

    // Use this for initialization
    void Start()
    {
        // The public methods rely on this cached ScrollRect, so they must not run before Start.
        scrollRect = GetComponent<ScrollRect>();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        onBeginDrag.Invoke();
        if (snapCoroutine != null)
        {
            StopCoroutine(snapCoroutine);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // At either end there is nothing to animate, so the page, 0 or count, is reported
        // directly.
        if (0.0f < scrollRect.horizontalNormalizedPosition && scrollRect.horizontalNormalizedPosition < 1.0f)
        {
            snapCoroutine = StartCoroutine(Snap());
        }
        else
        {
            int page = Mathf.RoundToInt(scrollRect.horizontalNormalizedPosition * count);
            onEndSnap.Invoke(page);
        }
    }

    IEnumerator Snap()
    {
        float from = scrollRect.horizontalNormalizedPosition;
        float to = 0;
        float t = 0f;
        float v = scrollRect.velocity.x;
        int toindex = 0;
        // A fast release picks the page in the direction of motion. With count 4 at 0.55 (2.2),
        // positive velocity floors to 2 and negative velocity ceils to 3; a slow release rounds to
        // 2.
        if (Mathf.Abs(v) > velocity)
        {
            if (v > 0)
            {
                toindex = Mathf.FloorToInt(from * count);
            }
            else
            {
                toindex = Mathf.CeilToInt(from * count);
            }
        }
        else
        {
            toindex = Mathf.RoundToInt(from * count);
        }
        to = (float)toindex / count;
        while (t < 1f)
        {
            // t grows by the share of duration elapsed each frame and is shaped by curve before
            // interpolating.
            t += Time.deltaTime / duration;
            scrollRect.horizontalNormalizedPosition = Mathf.Lerp(from, to, curve.Evaluate(t));
            yield return new WaitForEndOfFrame();
        }
        onEndSnap.Invoke(toindex);
    }

    public void SnapByDiff(int indexdiff)
    {
        int start_index = Mathf.RoundToInt(scrollRect.horizontalNormalizedPosition * count);
        int target_index = start_index + indexdiff;
        // Targets outside 0..count are ignored: with count 3 at index 3, a diff of +1 does
        // nothing.
        if (target_index >= 0 && target_index <= count)
        {
            if (snapCoroutine != null)
            {
                StopCoroutine(snapCoroutine);
            }
            snapCoroutine = StartCoroutine(SnapTo(target_index));
        }
    }
    IEnumerator SnapTo(int toindex)
    {
        float from = scrollRect.horizontalNormalizedPosition;
        float to = (float)toindex / count;
        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / duration;
            scrollRect.horizontalNormalizedPosition = Mathf.Lerp(from, to, curve.Evaluate(t));
            yield return new WaitForEndOfFrame();
        }
        onEndSnap.Invoke(toindex);
    }

    public void SetToIndex(int toindex)
    {
        scrollRect.horizontalNormalizedPosition = (float)toindex / count;
        onEndSnap.Invoke(toindex);
    }

}
