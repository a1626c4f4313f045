using System.Collections;
using UnityEngine;

public static class CoroutineUtil
{
    // waits in real time, whatever Time.timeScale is
    public static IEnumerator WaitForRealSeconds(float time)
    {
        float end = Time.realtimeSinceStartup + time;
        while (Time.realtimeSinceStartup < end)
        {
            yield return null;
        }
    }
}
