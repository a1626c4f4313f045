/*
 * Holds serialized UI bindings for each weapon and a name index over them. Initial must run before
 * GetWeaponUI, which returns null for unknown names; when two entries share a name, the later list
 * entry wins.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

[Serializable]
public class WeaponUI
{
    public GameObject weaponUIRoot; 
    public string name;
    public Sprite weaponIcon;
    public CoolDownEffect coolDown;
    public Text loadedBullet;
    public List<Image> remainBulletRatio;
    public ObjectSwitch weaponObj;
    public Texture bulletTexture;
    public int visualBulletMapping;
    public Text autoBuyEffectText;
}

[Serializable]
public class WeaponUIData
{
    [SerializeField]
    List<WeaponUI> weaponUIList = new List<WeaponUI>();
    Dictionary<string, WeaponUI> weaponUI = new Dictionary<string, WeaponUI>();

    /// <summary>
    /// Assigning a new list does not rebuild the name index; call Initial again afterwards.
    /// </summary>
    public List<WeaponUI> WeaponUIList {
        get { return weaponUIList; }
        set { weaponUIList = value; }
    }

    public void Initial()
    {
        foreach (var wui in weaponUIList)
        {
            weaponUI[wui.name] = wui;
        }
    }

    public WeaponUI GetWeaponUI(string name)
    {
        WeaponUI ret = null;
        weaponUI.TryGetValue(name, out ret);
        return ret;
    }
}
