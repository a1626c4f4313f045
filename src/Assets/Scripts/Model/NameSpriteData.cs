/*
 * Turns a serialized list of name-sprite pairs into a dictionary for lookup by name.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class NameSprite
{
    public string name;
    public Sprite sprite;
}

[System.Serializable]
public class NameSpriteData
{
    private bool isInit;

    public bool IsInit
    {
        get
        {
            return isInit;
        }
    }

    [SerializeField]
    private List<NameSprite> nameSpriteList = new List<NameSprite>();

    private Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

    public void Initial()
    {
        // Builds the dictionary only once; a repeated name overwrites the earlier entry.
        if (!isInit)
        {
            foreach (NameSprite ns in nameSpriteList)
            {
                sprites[ns.name] = ns.sprite;
            }
            isInit = true;
        }
    }

    /// <summary>
    /// Returns null for an unknown name, and for every name before Initial has run.
    /// </summary>
    public Sprite GetSprite(string name)
    {
        Sprite sprite = null;
        sprites.TryGetValue(name, out sprite);
        return sprite;
    }
}
