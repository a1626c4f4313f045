/*
 * Flashes a sprite's tint. Flash(t) records start and end times and starts a coroutine that ticks
 * every 0.025 s, raising the color from black toward white * Alpha and back over t seconds. Once
 * time passes the end, the color returns to black and onFlashEnd fires once. A flashStartTs above
 * 0 marks a flash in progress, and -1 means idle.
 */
using System.Collections;
using Brivavan;
using UnityEngine.Events;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteSketchFlash : MonoBehaviour
{


    private SpriteRenderer spriteRenderer;

    private float flashStartTs;
    private float flashEndTs;
    private IEnumerator flashRoutine;

    public float Alpha = 0.8f;
    public UnityEvent onFlashEnd = new UnityEvent();

    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }


    void OnDisable()
    {
        if (flashRoutine != null)
            StopCoroutine(flashRoutine);
        StopFlash();
    }

    /// <summary>
    /// Never exits: after a flash ends, the end time is float.MaxValue, so the loop idles until
    /// Flash or OnDisable stops it.
    /// </summary>
    IEnumerator UpdateBeh()
    {
        while (true)
        {
            if (Time.time > flashEndTs)
            {
                StopFlash();
                onFlashEnd.Invoke();
            } 
            else if(flashStartTs > 0)
            {
                StepChange();
            }
            yield return new WaitForSeconds(0.025f);
        }
    }


    void StopFlash()
    {
        if(flashStartTs > 0)
        {
            flashEndTs = float.MaxValue;
            flashStartTs = -1;
            ClipUpdate(Color.black);
        }
    }

    void ClipUpdate(Color color)
    {
        if(spriteRenderer)
        {
            // Alpha is forced to 1, so only the RGB tint changes.
            color.a = 1.0f;
            spriteRenderer.color = color;
        }
    }

    void StepChange()
    {
        // Triangle ramp: delta runs from 2 down to 0 and is folded when above 1, so brightness is
        // 0 at the start and end and peaks at the midpoint. A quarter of the way in, delta is 1.5,
        // which folds to 0.5.
        float delta = (flashEndTs - Time.time) * 2.0f / (flashEndTs - flashStartTs);
        if(delta > 1.0f)
        {
            delta = 2.0f - delta;
        }
        ClipUpdate(Color.white * Alpha * delta);
    }

    public void Flash(float t)
    {
        if (flashStartTs > 0)
            return;
        
        if (flashRoutine != null)
            StopCoroutine(flashRoutine);

        flashStartTs = Time.time;
        flashEndTs = flashStartTs + t;

        flashRoutine = UpdateBeh();
        StartCoroutine(flashRoutine);
    }
}
