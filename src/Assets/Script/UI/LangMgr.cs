/*
 * Localizes the UI from a JSON text asset of per-language string tables, a serialized list of
 * per-language sprites and a font per language. Text and sprites go to every LangTextCtrl,
 * LangImageCtrl and LangSpriteCtrl under the target roots, and fonts and font sizes go to every
 * loaded Text. LoadLangAssetAndUpdate is the entry point: it resolves the language, stores it in
 * GameData and rebuilds the lookup tables in LoadLangData. Only after that does it run the Update
 * methods, which read those tables.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;
using System;

public class LangMgr : MonoSingleton<LangMgr>
{
    GameData gdata;

    [SerializeField]
    TextAsset langAsset;
    [SerializeField]
    List<GameObject> targetRoots = new List<GameObject>();

    Dictionary<string, string> langData = new Dictionary<string, string>();

    [SerializeField]
    List<LangSpriteData> langSprite = new List<LangSpriteData>();

    Dictionary<string, Sprite> langSpriteData = new Dictionary<string, Sprite>();

    [SerializeField]
    List<LangFontData> langFont = new List<LangFontData>();

    Dictionary<SystemLanguage, Font> langFontData = new Dictionary<SystemLanguage, Font>();

    /// <summary>
    /// Adds the scene object named "UI" as a target root, then applies the language saved in
    /// GameData.
    /// </summary>
    void Start()
    {     
        gdata = GameData.Instance;

        targetRoots.Add(GameObject.Find("UI"));

        LoadLangAssetAndUpdate(gdata.Lang);
    }

    public override bool Initial()
    {
        gdata = GameData.Instance;

        return true;
    }

    public void LoadLangData(SystemLanguage lang)
    {
        langFontData.Clear();
        foreach (LangFontData fd in langFont)
        {
            langFontData[fd.lang] = fd.font;
        }

        // The asset's top level maps language names, as SystemLanguage.ToString() gives them, to
        // key-to-text objects; a language that is missing falls back to the English table.
        Dictionary<string, object> jsonData = Json.Deserialize(langAsset.ToString()) as Dictionary<string, object>;

        string strlang = lang.ToString();
        if (!jsonData.ContainsKey(strlang))
        {
            strlang = SystemLanguage.English.ToString();
        }

        Dictionary<string, object> data = jsonData[strlang] as Dictionary<string, object>;
        langData.Clear();
        foreach (KeyValuePair<string, object> kvp in data)
        {
            // Turns the two characters backslash and n into a real line break, so table text can
            // hold multi-line strings.
            langData[kvp.Key] = kvp.Value.ToString().Replace("\\n", Environment.NewLine);
        }

        langSpriteData.Clear();
        foreach (LangSpriteData sd in langSprite)
        {
            if (sd.key.Length > 0)
            {
                // Sprites are picked by lang itself, not by the fallback table name; any language
                // other than Chinese or Japanese takes the English sprite.
                switch(lang)
                {
                    case SystemLanguage.English:
                        langSpriteData[sd.key] = sd.eng;
                        break;

                    case SystemLanguage.Chinese:
                        langSpriteData[sd.key] = sd.cht;
                        break;

                    case SystemLanguage.Japanese:
                        langSpriteData[sd.key] = sd.jap;
                        break;

                    // default is English
                    default:
                        langSpriteData[sd.key] = sd.eng;
                        break;
                }
            }            
        }
    }

    public void LoadLangAssetAndUpdate(string langstr)
    {
        // Enum.Parse throws on a name that is not a SystemLanguage member.
        LoadLangAssetAndUpdate((SystemLanguage)Enum.Parse(typeof(SystemLanguage), langstr));
    }

    public void LoadLangAssetAndUpdate(SystemLanguage lang)
    {
        // Unknown means follow the device: the ChineseOnly setting forces Chinese, and the two
        // Chinese system variants collapse to Chinese because the sprites and font sizes are keyed
        // by that value.
        if (lang == SystemLanguage.Unknown) // By system
        {
            if (ScriptableSingleton<IdentificationSetting>.Instance.ChineseOnly)
            {
                lang = SystemLanguage.Chinese;
            }
            else
            {
                lang = Application.systemLanguage;
                if (lang == SystemLanguage.ChineseTraditional || lang == SystemLanguage.ChineseSimplified)
                {
                    lang = SystemLanguage.Chinese;
                }
            }            
        }

        // The resolved language, not Unknown, is what gets saved.
        if (gdata != null)
        {
            gdata.Lang = lang;
            gdata.Save();
        }

        LoadLangData(lang);

        UpdateLangText();

        UpdateFont();

        UpdateLangSprite();
    }

    public void UpdateLangText()
    {       
        foreach (GameObject rootGo in targetRoots)
        {
            LangTextCtrl[] texts = rootGo.GetComponentsInChildren<LangTextCtrl>(true);
            foreach (LangTextCtrl text in texts)
            {
                text.SetText(GetText(text.langKey));
            }
        }        
    }

    public void UpdateLangSprite()
    {
        foreach (GameObject rootGo in targetRoots)
        {
            LangImageCtrl[] imageLangs = rootGo.GetComponentsInChildren<LangImageCtrl>(true);
            foreach (LangImageCtrl il in imageLangs)
            {
                il.SetSprite(GetSprite(il.langKey));
            }

            LangSpriteCtrl[] spriteLangs = rootGo.GetComponentsInChildren<LangSpriteCtrl>(true);
            foreach (LangSpriteCtrl sl in spriteLangs)
            {
                sl.SetSprite(GetSprite(sl.langKey));
            }
        }
    }

    public void UpdateFont()
    {
        // FindObjectsOfTypeAll also returns inactive Text components, so every loaded Text,
        // including ones outside the target roots, gets the language font.
        UnityEngine.Object[] texts = Resources.FindObjectsOfTypeAll(typeof(Text));
        for (int i=0; i < texts.Length; ++i)
        {
            Text text = texts[i] as Text;
            text.font = GetFont(gdata.Lang);

            LangTextCtrl lText = text.GetComponent<LangTextCtrl>();
            if (lText != null)
            {
                text.fontSize = lText.fontSize.GetFontSize(gdata.Lang);
            }
        }         
    }

    public string GetText(string key)
    {
        string str = string.Empty;
        // An empty key returns an empty string without a warning; an unknown key logs a warning
        // and also returns empty.
        if (key != string.Empty && !langData.TryGetValue(key, out str))
        {
            Debug.LogWarning("Lang Key is Wrong! " + key);
            str = string.Empty;
        }
        return str;
    }

    public Sprite GetSprite(string key)
    {
        Sprite sprite = null;
        // Same pattern as GetText, but it returns null for an empty or unknown key.
        if (key != string.Empty && !langSpriteData.TryGetValue(key, out sprite))
        {
            Debug.LogWarning("Lang Key is Wrong! " + key);
        }
        return sprite;
    }

    public Font GetFont(SystemLanguage lang)
    {
        Font font;
        // Falls back to the English font; if English is also missing from langFont, the indexer
        // throws KeyNotFoundException.
        if (!langFontData.TryGetValue(lang, out font))
        {
            font = langFontData[SystemLanguage.English];
        }
        return font;
    }    
}

[Serializable]
public class LangSpriteData
{
    public string key;

    public Sprite eng;
    public Sprite cht;
    public Sprite jap;
}

[Serializable]
public class LangFontData
{
    public SystemLanguage lang;
    public Font font;
}

[Serializable]
public class LangTextFontSizeData
{
    public int engFontSize = 12;
    public int chtFontSize = 12;
    public int japFontSize = 12;

    public int GetFontSize(SystemLanguage lang)
    {
        // The default label shares the English case, so any language other than Chinese or
        // Japanese uses engFontSize.
        switch (lang)
        {
            // default is English
            default:
            case SystemLanguage.English:
                return engFontSize;

            case SystemLanguage.Chinese:
                return chtFontSize;

            case SystemLanguage.Japanese:
                return japFontSize;                
        }
    }
}
