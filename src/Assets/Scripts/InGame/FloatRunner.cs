/*
 * Displays a float in a Text and can count it toward a new value at playDiffPerSec units per
 * real-time second, unaffected by timeScale. SetFloat either jumps to the value or starts the
 * count, Update advances the count each frame, and StopPlay jumps to the target.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class FloatRunner : MonoBehaviour
{
    float nowFloat;
    float targetFloat;
    float lastUpdated;
    bool playing;
    public int decimalDigitLength = 1;
    public float playDiffPerSec = 10;
    // Use this for initialization
    void Start()
    {
        ShowNowFloat();
    }

    // Update is called once per frame
    void Update()
    {
        if (playing)
        {
            UpdateNowFloat();
        }
    }
    public void StopPlay()
    {
        nowFloat = targetFloat;
        playing = false;
        ShowNowFloat();
    }
    public void SetFloat(float f, bool effectEnable = false)
    {
        if (effectEnable)
        {
            targetFloat = f;
            lastUpdated = Time.realtimeSinceStartup;
            playing = true;
        }
        else
        {
            targetFloat = nowFloat = f;
            playing = false;
            ShowNowFloat();
        }
    }

    void UpdateNowFloat()
    {
        if (targetFloat != nowFloat)
        {
            // The step is elapsed real time times the rate, capped at the remaining distance: at
            // rate 10, 0.2 s since the last update moves 0 toward 5 by 2.
            float diff = (Time.realtimeSinceStartup - lastUpdated) * playDiffPerSec;
            diff = System.Math.Min(Mathf.Abs(targetFloat - nowFloat), diff);
            if (diff > 0)
            {
                if (targetFloat > nowFloat)
                {
                    nowFloat += diff;
                }
                else
                {
                    nowFloat += -diff;
                }
                // Advances by the time the step used, although ShowNowFloat then restamps
                // lastUpdated with the current time.
                lastUpdated += diff / playDiffPerSec;
                ShowNowFloat();
            }
        }
        else
        {
            playing = false;
        }
    }

    void ShowNowFloat()
    {
        // A negative digit count falls back to "F0"; 2 gives "F2", so 3.14159 shows as 3.14.
        string format = "F0";
        if (decimalDigitLength >= 0)
        {
            format = "F" + decimalDigitLength;
        }
        GetComponent<Text>().text = nowFloat.ToString(format);
        lastUpdated = Time.realtimeSinceStartup;
    }
}
