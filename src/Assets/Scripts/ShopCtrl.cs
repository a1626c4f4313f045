/*
 * Runs the shop screen: an ammo page built from two CSV tables and a coin page built from in-app
 * purchase packs. OnEnable takes the GameData, IABManager and LangMgr singletons and subscribes to
 * coin, token and purchase events, and OnDisable removes each of those subscriptions, so the two
 * must stay paired. Start runs after OnEnable, so the pages it builds can use the singletons
 * fetched there. Each item control is handed this instance, purchase progress toggles a waiting
 * overlay, and timed messages hide themselves through a coroutine.
 */
using Soomla.Store;
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using Brivavan;
using UnityEngine.UI;

public class ShopCtrl : MonoBehaviour
{
    /// <summary>
    /// Seconds a message from UpdateMessage stays up before the ResetMessage coroutine hides it.
    /// </summary>
    [SerializeField]
    private float messageShow = 3.0f;
    [SerializeField]
    private NameSpriteData sprites = new NameSpriteData();
    [SerializeField]
    private IntegerSpriteData coinSprites = new IntegerSpriteData();
    [SerializeField]
    private IntegerRunner gameCoinUI;
    [SerializeField]
    private IntegerRunner gameTokenUI;
    [SerializeField]
    private Animator messageAni;
    [SerializeField]
    private LangTextCtrl messageUI;

    private const string ammoSource = "Configs/shop_ammo";
    private const string unlockSource = "Configs/shop_unlock";
    private GameData gdata;
    /// <summary>
    /// Weapon name to unlock price, refilled from the unlock CSV every time the ammo page is built.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, int> unlockPrice = new System.Collections.Generic.Dictionary<string, int> ();
    /// <summary>
    /// Weapon name to (ammo count per purchase, discounted price), filled only once by
    /// LoadAmmoSource.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, Tuple<int, int>> ammoPrice = new System.Collections.Generic.Dictionary<string, Tuple<int, int>>();
    /// <summary>
    /// Key of the message now shown; UpdateMessage compares against it to avoid replaying the same
    /// failure message, and ResetMessage clears it.
    /// </summary>
    private string lastMessageKey;
    [SerializeField]
    private GameObject waitingUI;
    [SerializeField]
    private LangTextCtrl iapMessageUI;
    [SerializeField]
    private DialogUICtrl dialogUI;
    [SerializeField]
    private Text iapCoinText;

    private IABManager iabMgr;
    private LangMgr langMgr;
    [SerializeField]
    private GameObject ammoContentRoot;
    [SerializeField]
    private GameObject coinContentRoot;
    [SerializeField]
    private UnityEngine.Object shopAmmoItemPrefab;
    [SerializeField]
    private UnityEngine.Object shopCoinItemPrefab;

    private void OnEnable ()
    {
        gdata = MonoSingleton<GameData>.Instance;
        iabMgr = MonoSingleton<IABManager>.Instance;
        langMgr = MonoSingleton<LangMgr>.Instance;

        gdata.GameCoinChanged.AddListener (UpdateGameCoin);
        // Shows the current value at once without the counting effect; later changes arrive
        // through the listener with the effect on.
        UpdateGameCoinByEffect (false);
        gdata.GameTokenChanged.AddListener (UpdateGameToken);
        UpdateGameTokenByEffect (false);

        iabMgr.SetService (true);
        iabMgr.OnIABMessage += ShowIAPMessage;
        iabMgr.OnIABStart.AddListener (OnBuyStart);
        iabMgr.OnIABEnd.AddListener (OnBuyEnd);
        iabMgr.OnIABSuccess.AddListener (IAPSuccess);

    }

    /// <summary>
    /// Removes the handlers OnEnable added; a UnityEvent keeps duplicate listeners, so a missed
    /// removal would run a handler twice after the shop is re-enabled. It also hides any message so
    /// it is not visible the next time the shop opens.
    /// </summary>
    void OnDisable ()
    {
        gdata.GameCoinChanged.RemoveListener (UpdateGameCoin);
        gdata.GameTokenChanged.RemoveListener (UpdateGameToken);

        iabMgr.SetService (false);
        iabMgr.OnIABMessage -= ShowIAPMessage;
        iabMgr.OnIABStart.RemoveListener (OnBuyStart);
        iabMgr.OnIABEnd.RemoveListener (OnBuyEnd);
        iabMgr.OnIABSuccess.RemoveListener (IAPSuccess);

        ResetMessage ();
    }

    // Use this for initialization
    void Start ()
    {
        // The sprite tables are set up before the pages because both pages look up sprites while
        // creating their items.
        sprites.Initial ();
        coinSprites.Initial (true);

        InitialAmmoPage ();
        InitialCoinPage ();

        langMgr.UpdateFont ();
    }

    /// <summary>
    /// Returns at once if prices are already loaded, so later calls keep the first prices even if
    /// the discount bonus changes. A usable row has at least four columns: the name in column 1,
    /// the ammo count in column 2 and the price in column 3. Rows with an empty first column or
    /// "item" there are skipped, and a repeated name overwrites the earlier row.
    /// </summary>
    public void LoadAmmoSource()
    {
        if (ammoPrice.Count > 0)
            return;
        
        List<string[]> table;
        if(CSVReader.LoadResource(ammoSource, out table))
        {
            if(table.Count > 0)
            {
                GameData gdata = MonoSingleton<GameData>.Instance;

                foreach(string[] asset in table)
                {
                    if (asset.Length < 4)
                        continue;
                    if(asset[0].Length == 0) //comment
                        continue;
                    if(asset[0] == "item")
                        continue;
                    // The discount is applied once here and rounded down. For example, a price of
                    // 150 with AmmoDiscountBonus 0.25 gives floor(0.75 * 150) = 112.
                    ammoPrice[asset[1].Trim()] = new Tuple<int, int>(Common.IntParse(asset[2], 1), 
                            Mathf.FloorToInt((1 - gdata.AmmoDiscountBonus) * Common.IntParse(asset[3], 1 )));
                }
            }
        }
    }

    /// <summary>
    /// Both outputs are 0 and the result is false when the weapon has no ammo row, which includes
    /// any call before LoadAmmoSource has run.
    /// </summary>
    public bool GetAmmoPrice(string weapon, out int number, out int price)
    {
        number = price = 0;
        if(ammoPrice.ContainsKey(weapon))
        {
            Tuple<int, int> pair = ammoPrice[weapon];
            number = pair.Item1;
            price = pair.Item2;
            return true;
        }
        return false;
    }

    private void InitialAmmoPage()
    {
        // Cleared because Add throws on a key that is already present; a name listed twice in the
        // unlock CSV still throws.
        unlockPrice.Clear();
        List<string[]> table;
        if(CSVReader.LoadResource(unlockSource, out table))
        {
            if (table.Count > 0)
            {
                foreach(string[] pair in table)
                {
                    if (pair.Length < 2)
                        continue;
                    if(pair[0].Length == 0)
                        continue;
                    if(pair[0] == "item")
                        continue;
                    unlockPrice.Add(pair[0].Trim(), Common.IntParse(pair[1]));
                }
            }
        }

        // The ammo table, not the unlock table, decides which shop items appear.
        LoadAmmoSource();

        GlobalConfig globalCfg = MonoSingleton<GlobalConfig>.Instance;


        foreach (KeyValuePair<string, Tuple<int, int>> pair in ammoPrice)
        {
            WeaponConfig cfg = globalCfg.GetWeapon(pair.Key);
            // Only weapons that GlobalConfig knows get an item; any other name is logged and
            // skipped.
            if (cfg != null)
            {
                int unlockPri = 0;
                // TryGetValue sets unlockPri to 0 when the weapon has no unlock row.
                unlockPrice.TryGetValue(pair.Key, out unlockPri);

                ShopAmmoItemUICtrl itemUI = Common.GenFromPrefab<ShopAmmoItemUICtrl>(shopAmmoItemPrefab, false, ammoContentRoot);
                itemUI.Initial(pair.Key, pair.Value.Item1, pair.Value.Item2, unlockPri, sprites.GetSprite(pair.Key), this, langMgr.GetText("buy"), langMgr.GetText("unlock"), langMgr.GetText("locked"));
            }
            else
            {
                Log.W("no weapon name:" + pair.Key);
            }
        }
    }

    /// <summary>
    /// Uses the store's market items, with their price strings, when any are listed. Otherwise it
    /// falls back to the IAB asset's currency packs, labeled with a US price to two decimals. In
    /// both branches the first pack handled becomes the baseline for the recommend value.
    /// </summary>
    private void InitialCoinPage()
    {
        List<MarketItem> mkItems = iabMgr.marketItems;
        LangMgr langMgr = MonoSingleton<LangMgr>.Instance;
        if(mkItems.Count > 0)
        {
            int smallestCoin =0;
            int smallestPrice = 0;

            foreach (MarketItem mkitem in mkItems)
            {
                VirtualCurrencyPack pack = iabMgr.GetItem(mkitem.ProductId) as VirtualCurrencyPack;
                if (pack != null)
                {
                    PurchaseWithMarket purchase = pack.PurchaseType as PurchaseWithMarket;
                    if(smallestCoin <= 0)
                    {
                        smallestCoin = pack.CurrencyAmount;
                        smallestPrice = Mathf.CeilToInt((float)purchase.MarketItem.Price);
                    }

                    ShopCoinItemCtrl itemUI = Common.GenFromPrefab<ShopCoinItemCtrl>(shopCoinItemPrefab, false, coinContentRoot);

                    // Percent more coins per whole price unit than the baseline pack, with prices
                    // rounded up first. Baseline 100 coins at 0.99 (1) and a pack of 600 coins at
                    // 4.99 (5) give 100 * (6 / 5 - 1) = 20. The baseline itself gives 0, and the
                    // int cast truncates.
                    int recommend = (int)(100f * ((float)pack.CurrencyAmount / (float)smallestCoin
                        / ((float)Mathf.CeilToInt((float)purchase.MarketItem.Price) / (float)smallestPrice) - 1f));

                    itemUI.Initial(coinSprites.GetSprite(pack.CurrencyAmount), pack.CurrencyAmount, 
                        mkitem.MarketPriceAndCurrency, mkitem.ProductId, recommend, this, langMgr.GetText("buy"));
                }
            }
        }
        else
        {
            int smallestCoin =0;
            int smallestPrice = 0;

            VirtualCurrencyPack[] packs = iabMgr.jalvarexIABAsset.GetCurrencyPacks();
            foreach (VirtualCurrencyPack pack in packs)
            {
                PurchaseWithMarket purchase = pack.PurchaseType as PurchaseWithMarket;

                if(purchase != null)
                {
                    if (smallestCoin <= 0)
                    {
                        smallestCoin = pack.CurrencyAmount;
                        smallestPrice = Mathf.CeilToInt((float)purchase.MarketItem.Price);
                    }

                    ShopCoinItemCtrl itemUI = Common.GenFromPrefab<ShopCoinItemCtrl>(shopCoinItemPrefab, false, coinContentRoot);
                    int recommend = (int)(100f * ((float)pack.CurrencyAmount / (float)smallestCoin
                        / ((float)Mathf.CeilToInt((float)purchase.MarketItem.Price) / (float)smallestPrice) - 1f));
                    itemUI.Initial(coinSprites.GetSprite(pack.CurrencyAmount), pack.CurrencyAmount, 
                        "US " + purchase.MarketItem.Price.ToString("F2"), purchase.MarketItem.ProductId, recommend, this, langMgr.GetText("buy"));
                }
            }
        }
    }
    
    void UpdateGameCoin()
    {
        UpdateGameCoinByEffect (true);
    }

    /// <summary>
    /// effect goes to IntegerRunner.SetNumber: false on enable for an immediate value, true from
    /// the change listener.
    /// </summary>
    void UpdateGameCoinByEffect(bool effect)
    {
        gameCoinUI.SetNumber (gdata.GameCoin, effect);
    }

    public void UpdateGameToken()
    {
        UpdateGameTokenByEffect (true);
    }

    void UpdateGameTokenByEffect(bool effect)
    {
        gameTokenUI.SetNumber (gdata.GameToken, effect);
    }

    /// <summary>
    /// StopCoroutine with a string only stops coroutines started with that same string, which is
    /// why the hide timer below is started by name. A success always replays the message; a failure
    /// whose key is already shown only restarts the hide timer.
    /// </summary>
    public void UpdateMessage(string msgkey, bool success)
    {
        StopCoroutine ("ResetMessage");
        if (success || lastMessageKey != msgkey)
        {
            messageAni.gameObject.SetActive (true);
            lastMessageKey = msgkey;
            messageUI.SetText (langMgr.GetText (msgkey));
            messageAni.SetTrigger ("inflate");
        }
        StartCoroutine ("ResetMessage", messageShow);
    }

    /// <summary>
    /// Started by name with messageShow as its argument; waits that long, then hides the message
    /// through the parameterless overload.
    /// </summary>
    IEnumerator ResetMessage(float t)
    {
        yield return StartCoroutine (CoroutineUtil.WaitForRealSeconds (t));
        ResetMessage ();
    }

    /// <summary>
    /// Also called from OnDisable, so a message never carries over to the next time the shop opens.
    /// </summary>
    void ResetMessage()
    {
        lastMessageKey = string.Empty;
        messageAni.gameObject.SetActive (false);
        messageUI.SetText (string.Empty);
    }

    public void BuyItem(string productid, string payload)
    {
        iabMgr.Buy (productid, payload);
    }

    /// <summary>
    /// coin comes from the IAB success event; it fills {0} of the localized "msg_purchased" text
    /// and the "+" label.
    /// </summary>
    void IAPSuccess(int coin)
    {
        dialogUI.ShowDialog(string.Format(langMgr.GetText("msg_purchased"), coin));
        iapCoinText.text = "+"+coin.ToString();
        iapCoinText.gameObject.SetActive (true);
    }

    /// <summary>
    /// When isFinish is true the message is shown as a dialog. Otherwise the panel's parent is
    /// switched off and on again to restart it, and then the text is set.
    /// </summary>
    void ShowIAPMessage(string msgkey, bool isFinish)
    {
        if(isFinish)
        {
            dialogUI.ShowDialog(langMgr.GetText(msgkey));
        }
        else
        {
            iapMessageUI.transform.parent.gameObject.SetActive(false);;
            iapMessageUI.transform.parent.gameObject.SetActive(true);;
            iapMessageUI.UpdateSingle(msgkey, langMgr.GetText(msgkey));
        }
    }

    /// <summary>
    /// Escape is refused while the overlay is up and accepted again when it closes. Showing the
    /// overlay reuses the "waiting" message; hiding it switches off the message panel.
    /// </summary>
    public void WaitingUI(bool show)
    {
        MonoSingleton<EscapeMgr>.Instance.AcceptEscape = !show;
        waitingUI.SetActive(show);
        if (show)
        {
            ShowIAPMessage ("waiting", false);
        }
        else 
        {
            iapMessageUI.transform.parent.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Hooked to iabMgr.OnIABStart in OnEnable, as OnBuyEnd is hooked to OnIABEnd.
    /// </summary>
    public void OnBuyStart()
    {
        WaitingUI(true);
    }

    public void OnBuyEnd()
    {
        WaitingUI(false);
    }
}
