/*
 * Creates the instance of T on first access and creates a new one if it was destroyed.
 */
using UnityEngine;

public class ScriptableSingleton<T> : ScriptableObject where T : ScriptableObject
{
    static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = CreateInstance<T>();
            }
            return instance;
        }
    }
}
