/*
 * Same as LangImageCtrl but for a SpriteRenderer: it keeps a language key and applies a given
 * sprite.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(SpriteRenderer))]
public class LangSpriteCtrl : MonoBehaviour
{
    public string langKey = string.Empty;

    public void SetSprite(Sprite content)
    {
        GetComponent<SpriteRenderer>().sprite = content;
    }
}
