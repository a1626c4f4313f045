/*
 * Speeds up an Animator in steps while a hold lasts. StartHold starts a coroutine that checks
 * every 0.1 s whether the current level's hold time has passed since the last step. When it has,
 * the coroutine raises the level and applies that level's speed ratio. StopHold or disabling the
 * component stops this and restores the speed captured in OnEnable. Each speed is oriSpeed times
 * one ratio, so ratios never compound from level to level.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

public class FastForwardCtrl : MonoBehaviour
{
    [SerializeField]
    Animator animator;

    [ReadOnly][SerializeField]
    int holdTimeLevel;
    [SerializeField]
    [ReadOnly]
    float lastHoldTimeTs;
    [SerializeField]
    List<float> fastForwardSpeedRatio = new List<float>();
    [SerializeField]
    List<float> holdTime = new List<float>();

    public IntUnityEvent onFastForward = new IntUnityEvent();
    public UnityEvent onStopFastForward = new UnityEvent();

    #region [Read Only Values]
    [Header("Read Only Values")]
    [SerializeField]
    [ReadOnly]
    float oriSpeed = 1;
    #endregion

    void OnEnable()
    {
        if (animator != null)
        {
            // Captured on every enable, so changes to animator.speed made while this is disabled
            // become the new base.
            oriSpeed = animator.speed;
        }
    }

    void OnDisable()
    {
        StopFastForward();
    }

    IEnumerator UpdateBeh()
    {
        while (holdTimeLevel < holdTime.Count)
        {
            // Example with holdTime [1, 2]: after 1 s the level becomes 1 and FastForward(0)
            // applies ratio[0], and 2 s later FastForward(1) applies ratio[1]. The loop then ends
            // with the last speed still applied.
            if (Time.time - lastHoldTimeTs > holdTime[holdTimeLevel])
            {
                holdTimeLevel++;
                FastForward(holdTimeLevel - 1);
                lastHoldTimeTs = Time.time;
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void StartHold()
    {
        StopAllCoroutines();
        holdTimeLevel = 0;
        lastHoldTimeTs = Time.time;
        StartCoroutine(UpdateBeh());
    }

    public void StopHold()
    {
        StopAllCoroutines();
        holdTimeLevel = 0;
        lastHoldTimeTs = 0;
        StopFastForward();
    }

    public void FastForward(int level = 0)
    {
        if(animator != null)
        {
            // A negative level or an empty ratio list means normal speed, and a level past the
            // list clamps to the last ratio.
            if (level < 0 || fastForwardSpeedRatio.Count == 0)
            {
                animator.speed = oriSpeed;
            }else if (level >= fastForwardSpeedRatio.Count)
            {
                animator.speed = oriSpeed * fastForwardSpeedRatio[fastForwardSpeedRatio.Count - 1];
            }
            else
            {
                animator.speed = oriSpeed * fastForwardSpeedRatio[level];
            }
            onFastForward.Invoke(level);
        }
    }

    public void StopFastForward()
    {
        if (animator != null)
        {
            animator.speed = oriSpeed;
            onStopFastForward.Invoke();
        }
    }
}
