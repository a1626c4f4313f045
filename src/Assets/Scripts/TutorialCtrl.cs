/*
 * Runs keyed tutorial sequences whose pages are shown one at a time, and turns off
 * EscapeMgr.AcceptEscape while it is enabled. Initial must run before SetTutorialFlow, since it
 * builds the key lookup and hooks every child page so that finishing one hides it and advances the
 * flow. A flow ends by invoking its tutorialEnd, hiding this object and raising onTutorialOver.
 * The Do methods press shop buttons for the player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class TutorialCtrl : MonoBehaviour {

    [ReadOnly][SerializeField]
    TutorialFlow nowFlow = null;
    [ReadOnly][SerializeField]
    int nowFlowIndex = -1;
    [SerializeField]
    Transform shopAmmoItemRoot;

    [SerializeField]
    List<TutorialFlow> tutorials = new List<TutorialFlow>();
    Dictionary<string, TutorialFlow> tutorialsDict = new Dictionary<string, TutorialFlow>();
    GameData gdata;
    public UnityEvent onTutorialOver = new UnityEvent();

    [Serializable]
    public class TutorialFlow
    {
        public string key;
        public string conditionWeapon;
        public List<TutorialPageCtrl> tutorialPages = new List<TutorialPageCtrl>();
        public UnityEvent tutorialEnd = new UnityEvent();
    }

    private void OnEnable()
    {
        MonoSingleton<EscapeMgr>.Instance.AcceptEscape = false;
    }

    private void OnDisable()
    {
        MonoSingleton<EscapeMgr>.Instance.AcceptEscape = true;
    }

    // Use this for initialization
    public void Initial()
    {
        gdata = MonoSingleton<GameData>.Instance;

        nowFlow = null;
        nowFlowIndex = -1;
        for (int i = 0; i < tutorials.Count; i++)
        {
            // When a key repeats, the later flow wins.
            tutorialsDict[tutorials[i].key] = tutorials[i];
        }
        // Passing true includes inactive pages, which matters because pages stay hidden until
        // their turn.
        TutorialPageCtrl[] pages = GetComponentsInChildren<TutorialPageCtrl>(true);
        foreach (var page in pages)
        {
            page.Initial();
            page.onExecuteTarget.AddListener(() =>
            {
                page.gameObject.SetActive(false);
                SetFlowNext();
            });
        }
    }

    public bool SetTutorialFlow(string key)
    {
        // A flow starts only if its key exists and its conditionWeapon is still locked; otherwise
        // nothing is shown and the method returns false.
        if (tutorialsDict.TryGetValue(key, out nowFlow) && !gdata.IsWeaponUnlock(nowFlow.conditionWeapon))
        {
            // A flow with no pages shows this object with index -1 and no page active.
            nowFlowIndex = (nowFlow != null) && nowFlow.tutorialPages.Count > 0 ? 0 : -1;
            if (nowFlowIndex >= 0)
            {
                nowFlow.tutorialPages[nowFlowIndex].gameObject.SetActive(true);
            }
            gameObject.SetActive(true);
            return true;
        }
        return false;
    }

    void SetFlowNext()
    {
        // For example, with three pages, completing index 1 shows index 2, and completing index 2
        // ends the flow.
        if ((nowFlowIndex >= 0) && (nowFlowIndex + 1 < nowFlow.tutorialPages.Count))
        {
            nowFlowIndex++;
            nowFlow.tutorialPages[nowFlowIndex].gameObject.SetActive(true);
        }
        else
        {
            nowFlow.tutorialEnd.Invoke();
            nowFlowIndex = -1;
            nowFlow = null;
            gameObject.SetActive(false);
            onTutorialOver.Invoke();
        }
    }

    ShopAmmoItemUICtrl FindShopAmmoItemUICtrl(string weapon)
    {
        // Searches inactive items too and returns the first whose Weapon matches, or null.
        ShopAmmoItemUICtrl[] ctrls = shopAmmoItemRoot.GetComponentsInChildren<ShopAmmoItemUICtrl>(true);
        for (int i = 0; i < ctrls.Length; i++)
        {
            if (ctrls[i].Weapon == weapon)
            {
                return ctrls[i];
            }
        }
        return null;
    }

    public void DoUnlockWeapon(string weapon)
    {
        ShopAmmoItemUICtrl ctrl = FindShopAmmoItemUICtrl(weapon);
        if (ctrl != null)
        {
            // Acts as if the player clicked the shop button; an unknown weapon does nothing.
            ctrl.OnBuyUnlockBtnClick();
        }
    }

    public void DoBuyWeaponAmmo(string weapon)
    {
        ShopAmmoItemUICtrl ctrl = FindShopAmmoItemUICtrl(weapon);
        if (ctrl != null)
        {
            ctrl.OnBuyBtnClick();
        }
    }

    public void TutorialAddCoin(int coin)
    {
        gdata.GameCoin += coin;
    }
}
