/*
 * Keeps a language key, format parameters and the last raw string for a Text. SetLangKey only
 * records the key and parameters; SetText or UpdateSingle writes the text; UpdateParam re-formats
 * the cached raw string with new parameters.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LangTextCtrl : MonoBehaviour
{
    [ReadOnly]
    [SerializeField] string[] paramStrs;

    [Header("Read Only Values")]
    [ReadOnly]
    [SerializeField] string oriContentCache;
    public string langKey = string.Empty;
    public LangTextFontSizeData fontSize = new LangTextFontSizeData();

    public void SetLangKey(string key, params string[] strs)
    {
        langKey = key;
        paramStrs = strs;
    }

    public void UpdateSingle(string key, string content, params string[] strs)
    {
        langKey = key;
        paramStrs = strs;
        SetText(content);
    }

    public void SetText(string content)
    {
        oriContentCache = content;
        // With parameters, the content is a format string, so "Rank {0}" with "3" shows "Rank 3";
        // it must not reference more indices than there are parameters, or string.Format throws.
        // Without parameters it shows verbatim, braces included.
        if (paramStrs != null && paramStrs.Length > 0)
        {
            GetComponent<Text>().text = string.Format(oriContentCache, paramStrs);
        }
        else
        {
            GetComponent<Text>().text = oriContentCache;
        }
    }
    //更新參數
    public void UpdateParam(params string[] strs)
    {
        paramStrs = strs;

        if (paramStrs != null && paramStrs.Length > 0)
        {
            GetComponent<Text>().text = string.Format(oriContentCache, paramStrs);
        }
        else
        {
            GetComponent<Text>().text = oriContentCache;
        }
    }

}
