/*
 * Persistent singleton linking the game to the Soomla store. Start builds the store asset from the
 * "Configs/iab" resource and initializes SoomlaStore. Store events then set the initialized flag,
 * cache market items sorted by price, and turn purchase start, cancel and error into UnityEvents
 * plus a message key. A purchased currency pack adds coins to GameData, counts the purchase, takes
 * the amount from the Soomla inventory, saves, and reports a business event. Store event
 * subscriptions live between OnEnable and OnDisable.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Soomla;
using Soomla.Store;

public class IABManager : MonoSingleton<IABManager> {
    const string iapSource = "Configs/iab"; 

    [ReadOnly]
    [SerializeField]
    bool storeInitial = false;
    public bool StoreInitial
    {
        get { return storeInitial; }
        private set { storeInitial = value; }
    }

    [SerializeField]
    [ReadOnly]
    bool serviceOn = false;
    public bool ServiceOn
    {
        get { return serviceOn; }
        private set { serviceOn = value; }
    }



    /// <summary>
    /// isFinish is false for the purchase-start message and true for cancel and error. A successful
    /// purchase sends no message.
    /// </summary>
    public delegate void IABMessageEvent(string message,bool isFinish);
    private IABMessageEvent onIABMessage;
    public event IABMessageEvent OnIABMessage
    {
        add { onIABMessage += value; }
        remove { onIABMessage -= value; }
    }

    public JalvarexIABAsset jalvarexIABAsset;

    public List<MarketItem> marketItems = new List<MarketItem>();

    //invoke event
    public IntUnityEvent OnIABSuccess = new IntUnityEvent();
    public UnityEngine.Events.UnityEvent OnIABStart = new UnityEngine.Events.UnityEvent();
    public UnityEngine.Events.UnityEvent OnIABEnd = new UnityEngine.Events.UnityEvent();

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    void OnEnable()
    {
        StoreEvents.OnSoomlaStoreInitialized += OnSoomlaStoreInitialized;
        StoreEvents.OnMarketItemsRefreshFinished += OnMarketItemsRefreshFinished;
        StoreEvents.OnMarketPurchaseStarted += OnMarketPurchaseStarted;
        StoreEvents.OnMarketPurchase += OnMarketPurchase;
        StoreEvents.OnMarketPurchaseCancelled += OnMarketPurchaseCancelled;
        StoreEvents.OnUnexpectedErrorInStore += OnUnexpectedErrorInStore;
    }

    void OnDisable()
    {
        StoreEvents.OnSoomlaStoreInitialized -= OnSoomlaStoreInitialized;
        StoreEvents.OnMarketItemsRefreshFinished -= OnMarketItemsRefreshFinished;
        StoreEvents.OnMarketPurchaseStarted -= OnMarketPurchaseStarted;
        StoreEvents.OnMarketPurchase -= OnMarketPurchase;
        StoreEvents.OnMarketPurchaseCancelled -= OnMarketPurchaseCancelled;
        StoreEvents.OnUnexpectedErrorInStore -= OnUnexpectedErrorInStore;
    }



    // Use this for initialization
    void Start () {
        jalvarexIABAsset = new JalvarexIABAsset(iapSource);
        SoomlaStore.Initialize(jalvarexIABAsset);
    }
    /// <summary>
    /// 在UnityEditor為Play mode才能啟動服務，否則需關閉，應設為會被自動更換的屬性
    /// </summary>
    /// <param name="on"></param>
    public void SetService(bool on)
    {
        // Acts only on a change, so repeated calls with the same value neither start nor stop the
        // background service again.
        if (serviceOn != on)
        {
            serviceOn = on;
            if (serviceOn)
            {
                SoomlaStore.StartIabServiceInBg();
            }
            else
            {
                SoomlaStore.StopIabServiceInBg();
            }
        }
    }

    public void RefreshMarketItems()
    {
        SoomlaStore.RefreshMarketItemsDetails();
    }

    public void Buy(string productId, string payload)
    {
        SoomlaStore.BuyMarketItem(productId, payload);
    }

    public PurchasableVirtualItem GetItem(string productid)
    {
        return StoreInfo.GetPurchasableItemWithProductId(productid);
    }

    #region IAB Response Reaction

    public void OnSoomlaStoreInitialized()
    {
        storeInitial = true;
    }

    public void OnMarketItemsRefreshFinished(List<MarketItem> items)
    {
        // The list from the event replaces the cache and is sorted in place by Price, cheapest
        // first.
        marketItems = items;
        marketItems.Sort((a, b) => { return a.Price.CompareTo(b.Price); });
    }

    void OnMarketPurchaseStarted(PurchasableVirtualItem pvi)
    {
        // OnIABStart pairs with OnIABEnd, which fires on purchase, cancel or error.
        OnIABStart.Invoke();
        CallIABMessage("msg_purchaseStart",false);
    }

    public void OnMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra)
    {
        Log.L("[OnMarketPurchase]");
        OnIABEnd.Invoke();
        VirtualCurrencyPack cpi = pvi as VirtualCurrencyPack;
        // Only currency packs with a positive amount are credited. Any other purchased item only
        // raises OnIABEnd.
        if (cpi != null && cpi.CurrencyAmount > 0)
        {
            GameData gameData = MonoSingleton<GameData>.Instance;
            //add count
            gameData.GameCoin += cpi.CurrencyAmount;
            gameData.SetHistoryRecordAdd(HistoryRecordType.IAPCount, 1);

            // The same amount is taken from the Soomla inventory for the pack's currency item.
            // GameData is saved after the coin and record changes.
            StoreInventory.TakeItem(cpi.CurrencyItemId, cpi.CurrencyAmount);
            gameData.Save();

            MarketItem mi = null;
            // The first cached market item whose ProductId equals the purchased ItemId is used for
            // analytics.
            foreach(var m in marketItems)
            {
                if(m.ProductId == pvi.ItemId)
                {
                    mi = m;
                    break;
                }
            }

            // Success fires with the amount even when no market item matches.
            OnIABSuccess.Invoke(cpi.CurrencyAmount);
            if(mi == null)
            {
                Log.W("[OnMarketPurchase] find market item error! itemid: " + pvi.ItemId);
            }
            else
            {
                // Micros are divided by 1,000,000 and truncated to int. For example, 1,990,000
                // micros reports 1.
                GameAnalyticsSDK.GameAnalytics.NewBusinessEvent(mi.MarketCurrencyCode,(int)(mi.MarketPriceMicros / 1000000),cpi.CurrencyItemId,pvi.ItemId,UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            }
        }
    }

    void OnMarketPurchaseCancelled(PurchasableVirtualItem pvi)
    {
        OnIABEnd.Invoke();
        CallIABMessage("msg_purchaseCancel",true);
    }

    public void OnUnexpectedErrorInStore(string message)
    {
        Log.W("UnexpectedErrorInStore:\n" + message);
        OnIABEnd.Invoke();
        CallIABMessage("msg_purchaseError",true);
    }

    /// <summary>
    /// With no subscribers, the message is dropped.
    /// </summary>
    void CallIABMessage(string msg, bool isFinish)
    {
        if(onIABMessage != null)
        {
            onIABMessage(msg,isFinish);
        }
    }
    #endregion
}
