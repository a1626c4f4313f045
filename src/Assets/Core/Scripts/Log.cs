/*
 * Thin wrappers sending a message to Unity's Debug log as info or warning.
 */
using UnityEngine;

public static class Log
{
    public static void L(string msg)
    {
        Debug.Log(msg);
    }

    public static void W(string msg)
    {
        Debug.LogWarning(msg);
    }
}
