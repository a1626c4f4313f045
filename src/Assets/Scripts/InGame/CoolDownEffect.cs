/*
 * Animates an Image's fill from full to empty over a given time as a cooldown indicator, raising
 * onPreStart when a run starts and onEnd when it empties.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MarchingBytes;
using UnityEngine.Events;

public class CoolDownEffect : MonoBehaviour
{
    public UnityEvent onPreStart;
    public UnityEvent onEnd;

    [SerializeField] Image image;
    [SerializeField] [ReadOnly] bool activeEffect = false;
    [SerializeField] [ReadOnly] float totalTime;
    [SerializeField] [ReadOnly] float endTs;

    // Use this for initialization
    void Start()
    {
        if(image == null)
        {
            image = GetComponent<Image>();
        }
    }

    IEnumerator UpdateBeh()
    {
        while (true)
        {
            // Fill is the remaining fraction of time: for t = 4, one second in gives 0.75.
            var r = (endTs - Time.time) / totalTime;
            if(r <= 0)
            {
                image.fillAmount = 0;
                activeEffect = false;
                break;
            }
            image.fillAmount = r;
            yield return null;
        }
        // onEnd fires only when a run drains fully; a run cut short by a restart never gets here.
        onEnd.Invoke();
    }

    public void StartEffect(float t)
    {
        if(image != null)
        {
            // Restarting mid-run stops the old coroutine, so only one coroutine updates the fill.
            if (activeEffect)
            {
                StopAllCoroutines();
            }
            activeEffect = true;
            totalTime = t;
            endTs = Time.time + t;
            image.fillAmount = 1;
            onPreStart.Invoke();
            StartCoroutine(UpdateBeh());
        }
    }
    
}
