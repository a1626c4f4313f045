/*
 * A circular zone placed relative to its parent, against whose world-space radius callers test
 * points; an optional animation shows it and plays its exit shortly before its lifetime ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WeakPointRange : MonoBehaviour {
    [SerializeField]
    Animator ani;

    public Transform weakui;
    public float radius = 1f;
    public float minTime = 1f;
    public float maxTime = 2f;

    private float AbRadius()
    {
        // Only the x scale is used, e.g. radius 2 at lossyScale.x 0.5 gives 1.
        return radius * transform.lossyScale.x;
    }

    public void SetActive(Vector2 _relatedPos, float _radius, float livetime, bool showui)
    {
        // Cancels any exit still pending from an earlier activation.
        StopAllCoroutines();

        this.transform.localPosition = new Vector3(_relatedPos.x, _relatedPos.y);
        radius = _radius;
        weakui.localScale = new Vector3(_radius, _radius,1);
        gameObject.SetActive(true);

        if (showui)
        {
            ani.ResetTrigger("exit");
            ani.SetTrigger("showup");
            // The exit is triggered 0.5 seconds before livetime ends.
            StartCoroutine(AniExit(livetime-0.5f));
        }
    }

    IEnumerator AniExit(float delay)
    {
        yield return new WaitForSeconds(delay);
        ani.SetTrigger("exit");
    }

    public void SetInactive()
    {
        gameObject.SetActive(false);
    }


    public bool CheckInRange(Vector2 pos, float additionalRange)
    {
        return Vector2.Distance(transform.position, pos) <= (AbRadius() + additionalRange);
    }

    public Vector2 CalcRelatedBoundPos(Vector2 pos)
    {
        // Returns pos if it lies within the radius, and otherwise the point on the circle's edge
        // in the direction of pos.
        return Vector2.MoveTowards(transform.position, pos, AbRadius());
    }
}
