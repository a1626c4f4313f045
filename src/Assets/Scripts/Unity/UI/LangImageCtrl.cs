/*
 * Holds a language key next to an Image and swaps that Image's sprite when given one.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class LangImageCtrl : MonoBehaviour
{
    public string langKey = string.Empty;

    public void SetSprite(Sprite content)
    {
        GetComponent<Image>().sprite = content;
    }
}
