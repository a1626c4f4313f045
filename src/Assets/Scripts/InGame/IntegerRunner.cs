/*
 * Displays an integer in a Text and counts it toward a target at a rate measured in real time. It
 * raises onValueChanged for each intermediate value shown and onValueEnd when the target is
 * reached. When maxTimeLimit is positive, the rate is raised so that a count takes no longer than
 * that limit.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class IntegerRunner : MonoBehaviour
{
    [SerializeField] [ReadOnly] int realPlayDiffPerSec;
    [SerializeField] [ReadOnly] int targetNumber;
    public int TargetNumber { get { return targetNumber; } }
    [SerializeField] [ReadOnly] int nowNumber;
    public int NowNumber { get { return nowNumber; } }

    float lastUpdated;
    public int playDiffPerSec = 100;
    public float maxTimeLimit = -1;
    public IntUnityEvent onValueChanged = new IntUnityEvent();
    public IntUnityEvent onValueEnd = new IntUnityEvent();

    // Use this for initialization
    void Start()
    {
        ShowNowNumber(true);
    }

    // Update is called once per frame
    void Update()
    {
        UpdateNowNumber();
    }

    public void StopPlay()
    {
        nowNumber = targetNumber;
        ShowNowNumber();
    }
    public void SetNumber(int newNum, bool effectEnable = false)
    {
        if (effectEnable)
        {
            targetNumber = newNum;
            lastUpdated = Time.realtimeSinceStartup;
            realPlayDiffPerSec = playDiffPerSec;
            // Counting from 0 to 1000 at 100 per second would take 10 s; with a 2 s limit the rate
            // becomes ceil(1000 / 2) = 500.
            if (maxTimeLimit > 0 && maxTimeLimit < (float)Mathf.Abs(targetNumber - nowNumber) / realPlayDiffPerSec)
            {
                realPlayDiffPerSec = (int)Mathf.Ceil((float)Mathf.Abs(targetNumber - nowNumber) / maxTimeLimit);
            }

            // Update raises events only while the values differ, so a count whose target equals
            // the current value ends right here.
            if (nowNumber == targetNumber)
            {
                onValueEnd.Invoke(nowNumber);
            }
        }
        else
        {
            targetNumber = nowNumber = newNum;
            ShowNowNumber();
        }
    }

    void ShowNowNumber(bool init = false)
    {
        // init skips events, so the first display from Start raises nothing.
        GetComponent<Text>().text = nowNumber.ToString();
        if (!init)
        {
            if (targetNumber == nowNumber)
            {
                onValueEnd.Invoke(nowNumber);
            }
            else
            {
                onValueChanged.Invoke(nowNumber);
            }
        }

    }

    void UpdateNowNumber()
    {
        if (targetNumber != nowNumber)
        {
            // Truncating to int makes short frames give 0. lastUpdated advances only by the time
            // whole steps used, so the remainder carries over: at 100 per second, 0.005 s gives
            // nothing and 0.01 s gives one step.
            int diff = (int)((Time.realtimeSinceStartup - lastUpdated) * realPlayDiffPerSec);
            diff = System.Math.Min(Mathf.Abs(targetNumber - nowNumber), diff);
            if (diff > 0)
            {
                if (targetNumber > nowNumber)
                {
                    nowNumber += diff;
                }
                else
                {
                    nowNumber += -diff;
                }
                lastUpdated += (float)diff / realPlayDiffPerSec;
                ShowNowNumber();
            }
        }
    }
}
