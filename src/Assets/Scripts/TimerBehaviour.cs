/*
 * Fires OnTimeUp and onTimeUpEvent once definiteTime seconds have passed since Start or the last
 * ResetTimer. It checks every 0.1 seconds, so firing can lag by up to that much.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TimerBehaviour : MonoBehaviour {
    public delegate void TimerEvent(TimerBehaviour sender);

    public event TimerEvent OnTimeUp;
    public UnityEvent onTimeUpEvent;
    public bool onceEvent;

    public float definiteTime = 1f;
    float endTime;
    bool isTrigger;
    public bool realtime = false;

    // Use this for initialization
    void Start () {
        ResetTimer();
	}

    IEnumerator UpdateBeh()
    {
        while (true)
        {
            if (!isTrigger)
            {
                // realtime reads a clock that ignores Time.timeScale, and isTrigger stops repeat
                // firing until ResetTimer.
                if ((realtime ? Time.realtimeSinceStartup : Time.time) > endTime)
                {
                    EndTimer();
                }
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void ResetTimer()
    {
        // Stops the previous polling loop so that a reset never leaves two loops running.
        StopAllCoroutines();
        isTrigger = false;
        endTime = (realtime ? Time.realtimeSinceStartup : Time.time) + definiteTime;
        StartCoroutine(UpdateBeh());
    }

    public void EndTimer()
    {
        isTrigger = true;
        if (OnTimeUp != null)
        {
            OnTimeUp(this);
            // With onceEvent, both listener sets are cleared after firing, so a later reset fires
            // nothing until listeners are added again.
            if (onceEvent)
            {
                OnTimeUp = null;
            }
        }
        onTimeUpEvent.Invoke();
        if (onceEvent)
        {
            onTimeUpEvent.RemoveAllListeners();
        }
    }
}
