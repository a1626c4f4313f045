/*
 * Provides a lazily created singleton base for MonoBehaviours and a list that maps integer
 * thresholds to sprites.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class IntegerSprite
{
    public int integer;
    public Sprite sprite;
}

[Serializable]
public class IntegerSpriteData
{
    public bool ascending = true;

    [SerializeField]
    private List<IntegerSprite> spriteList = new List<IntegerSprite>();

    /// <summary>
    /// Sorts by threshold, rising if ascending is set and falling otherwise; GetSprite depends on
    /// this order.
    /// </summary>
    public void Initial(bool sort = true)
    {
        if (ascending)
        {
            spriteList.Sort((IntegerSprite a, IntegerSprite b) => { return a.integer.CompareTo(b.integer); });
        }
        else
        {
            spriteList.Sort((IntegerSprite a, IntegerSprite b) => { return -1 * a.integer.CompareTo(b.integer); });
        }        
    }

    public Sprite GetSprite(int integer)
    {
        foreach (IntegerSprite sleSprite in spriteList)
        {
            // The first threshold the value does not pass wins: ascending [10, 20, 30] gives the
            // 20 sprite for 15, and descending [30, 20, 10] gives it for 25.
            if (ascending ? integer <= sleSprite.integer : integer >= sleSprite.integer)
            {
                return sleSprite.sprite;
            }
        }

        // A value past all thresholds, such as 40 in the ascending list, takes the last entry; an
        // empty list gives null.
        if (spriteList.Count > 0)
        {
            return spriteList[spriteList.Count - 1].sprite;
        }
        else
        {
            return null;
        }
    }
}

public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T instance;

    public static T Instance
    {
        get
        {
            // Finds an existing T in the scene before creating a GameObject named after the type;
            // the result is cached in the static field.
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
                if (instance == null)
                {
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
            }
            return instance;
        }
    }

    public virtual bool Initial()
    {
        return true;
    }
}
