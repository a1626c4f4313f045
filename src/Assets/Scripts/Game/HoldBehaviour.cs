/*
 * Turns TouchScript touches inside validField into hold gestures. On touch begin, a ray from the
 * main camera looks for a target; a PressReceiver on the press layer gets an immediate press, and
 * otherwise the begin event fires and Callback starts repeating. Each repeat fires the hold event
 * with the touches still in the field, or ends the hold when none remain. Any touch end or cancel
 * also ends it. Whether "Callback" is pending is the only state that marks a hold in progress.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class HoldBehaviour : MonoBehaviour {
    public LayerMask targetLayer;
    public LayerMask executePressLayer;
    public float timeToHold = 0.3f;

    public float periodTime = 0.5f;

    private EventHandler<TouchScript.TouchEventArgs> onHoldBeginInvoker;
    public event EventHandler<TouchScript.TouchEventArgs> OnHoldGestureBegin
    {
        add { onHoldBeginInvoker += value; }
        remove { onHoldBeginInvoker -= value; }
    }

    private EventHandler<TouchScript.TouchEventArgs> onHoldInvoker;
    public event EventHandler<TouchScript.TouchEventArgs> OnHoldGesture
    {
        add { onHoldInvoker += value; }
        remove { onHoldInvoker -= value; }
    }

    private EventHandler<TouchScript.TouchEventArgs> onHoldEndInvoker;
    public event EventHandler<TouchScript.TouchEventArgs> OnHoldGestureEnd
    {
        add { onHoldEndInvoker += value; }
        remove { onHoldEndInvoker -= value; }
    }

    public BoxCollider2D validField; //操作區域

    TouchScript.ITouchManager touchMgr;
    void OnEnable()
    {
        touchMgr = TouchScript.TouchManager.Instance;

        touchMgr.TouchesBegan += OnTouchEvent;
        touchMgr.TouchesEnded += OnTouchEnded;
        touchMgr.TouchesCancelled += OnTouchEnded;
    }
    void OnDisable()
    {
        if(touchMgr != null)
        {
            touchMgr.TouchesBegan -= OnTouchEvent;
            touchMgr.TouchesEnded -= OnTouchEnded;
            touchMgr.TouchesCancelled -= OnTouchEnded;
        }
    }

    void OnTouchEvent(object sender, TouchScript.TouchEventArgs e)
    {
        // While a hold is running, new touches are ignored, so only one hold runs at a time.
        if (IsInvoking("Callback")) return;

        foreach (TouchScript.ITouch touch in touchMgr.ActiveTouches)
        {
            if (CheckInRange(Camera.main.ScreenToWorldPoint(touch.Position)))
            {
                Ray ray = Camera.main.ScreenPointToRay(new Vector3(touch.Position.x, touch.Position.y, Camera.main.nearClipPlane));
                RaycastHit2D hit = Physics2D.GetRayIntersection(ray, Mathf.Infinity, targetLayer);

                if (hit.transform != null)
                {
                    // A single-bit mask is compared with the whole mask value, so this matches
                    // only when executePressLayer holds exactly this one layer. For example, layer
                    // 8 gives 256, and the mask value must be 256.
                    if (1 << hit.transform.gameObject.layer == executePressLayer.value)
                    {
                        PressReceiver receiver = hit.transform.GetComponent<PressReceiver>();
                        if (receiver != null)
                        {
                            receiver.PressInvoke(sender, touch.Position);
                            // A handled press ends processing here, and no hold is started for
                            // this touch.
                            break;//執行按下瞬間的反應
                        }
                    }

                    //event invoke
                    if (onHoldBeginInvoker != null)
                    {
                        List<TouchScript.ITouch> hitTouches = new List<TouchScript.ITouch>();
                        hitTouches.Add(touch);
                        onHoldBeginInvoker(this, new TouchScript.TouchEventArgs(hitTouches));
                    }

                    // With the defaults, the first hold tick comes 0.3 s after the touch and then
                    // one comes every 0.5 s.
                    InvokeRepeating("Callback", timeToHold, periodTime);
                    break; //已判斷到一個觸控則退出
                }
            }
        }
        return;
    }

    void OnTouchEnded(object sender, TouchScript.TouchEventArgs e)
    {
        HoldStop();
    }

    /// <summary>
    /// Touches are rechecked against validField only when a hold listener exists. Without one, the
    /// repeat keeps running until a touch ends.
    /// </summary>
    void Callback()
    {
        //event invoke
        if (onHoldInvoker != null)
        {
            List<TouchScript.ITouch> hitTouches = new List<TouchScript.ITouch>();

            foreach (TouchScript.ITouch touch in touchMgr.ActiveTouches)
            {
                if (CheckInRange(Camera.main.ScreenToWorldPoint(touch.Position)))
                {
                    hitTouches.Add(touch);
                }
            }

            if (hitTouches.Count > 0)
            {
                onHoldInvoker(this, new TouchScript.TouchEventArgs(hitTouches));
            }
            else
            {
                //invoke cancel
                HoldStop();
            }
        }
    }

    bool CheckInRange(Vector3 worldPos)
    {
        return validField.OverlapPoint(worldPos);
    }

    void HoldStop()
    {
        CancelInvoke("Callback");//停止長按

        //event invoke
        if (onHoldEndInvoker != null)
        {
            // The end event carries null arguments, so its handlers cannot read touches from it.
            onHoldEndInvoker(this, null);
        }
    }

    /// <summary>
    /// Fires the end event and restarts the timer, so the next tick again waits timeToHold.
    /// </summary>
    public void ReInvoke()
    {
        HoldStop();
        InvokeRepeating("Callback", timeToHold, periodTime);
    }
}
