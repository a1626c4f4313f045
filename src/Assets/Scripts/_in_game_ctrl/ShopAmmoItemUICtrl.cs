/*
 * A shop row that sells a fixed bundle of ammo for one weapon, or sells the weapon's unlock while
 * it is still locked. Initial must run first: it caches the GameData, AudioMgr and ShopCtrl
 * instances, fills the labels, and sets the lock-dependent look. Both buy handlers check coins
 * before spending them, record the spend in GameData history, and play a success or error sound.
 * Weapon state comes from WeaponMgr when the active scene is named "game" and from FrontPage
 * otherwise. Outside that scene, changes are saved right away.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ShopAmmoItemUICtrl : MonoBehaviour
{
    [Header("UI")]
    [SerializeField]
    Image ammoItemBg;
    [SerializeField]
    Color lockStatusBgColor;
    [SerializeField]
    Color unlockStatusBgColor;
    [SerializeField]
    Image ammoItemIcon;
    [SerializeField]
    IntegerRunner nowNumberUI;
    [SerializeField]
    Text maxNumberUI;
    [SerializeField]
    Text itemNumberUI;
    [SerializeField]
    Text coinNumberUI;
    [SerializeField]
    Text buyBtnText;
    [SerializeField]
    Text unlockBtnText;
    [SerializeField]
    Text lockedMsgText;
    [SerializeField]
    string buyAmmoSound;
    [SerializeField]
    string buyAmmoErrorSound;

    [Header("Read Only Values")]
    [ReadOnly]
    [SerializeField]
    string weapon;
    [SerializeField]
    [ReadOnly]
    int itemNumber;
    [ReadOnly]
    [SerializeField]
    int coinNumber;
    [SerializeField]
    [ReadOnly]
    int buyUnlockCoinNumber;
    [SerializeField]
    List<GameObject> lockStatusInfo = new List<GameObject>();
    [SerializeField]
    List<GameObject> unlockStatusInfo = new List<GameObject>();

    /// <summary>
    /// Stays false until Initial runs, so OnEnable skips the refresh while gdata and weapon are
    /// still unset.
    /// </summary>
    bool initial = false;

    GameData gdata;
    ShopCtrl shopCtrl;
    AudioMgr audioMgr;

    public string Weapon {  get { return weapon; } }

    /// <summary>
    /// Refreshes the bullet count each time the row is shown again, because ammo may have been used
    /// or bought while it was hidden.
    /// </summary>
    void OnEnable()
    {
        if(initial)
        {
            UpdateNowNumberUI();
        }
    }

    /// <summary>
    /// The weapon key must exist both in GlobalConfig's weapon list and in the weapon dictionary of
    /// the active scene's manager, because every lookup below indexes by it directly.
    /// </summary>
    public void Initial(string _weapon, int item_number, int coin_number, int buyunlockCoin_number, Sprite pic, ShopCtrl _shop, string buyText, string unlockText, string lockedText)
    {
        initial = true;

        gdata = GameData.Instance;
        audioMgr = AudioMgr.Instance;
        shopCtrl = _shop;

        weapon = _weapon;
        itemNumber = item_number;
        coinNumber = coin_number;
        buyUnlockCoinNumber = buyunlockCoin_number;
        ammoItemIcon.sprite = pic;
        itemNumberUI.text = itemNumber.ToString();
        var weapons = GlobalConfig.Instance.GetAllWeapon();
        var weaponcfg = weapons[weapon];
        // The carry cap is shown as "/N" beside the animated current count, for example "/120".
        maxNumberUI.text = "/" + weaponcfg.CarryMax.ToString();
        buyBtnText.text = buyText;
        unlockBtnText.text = unlockText;
        lockedMsgText.text = lockedText;

        UpdateNowNumberUI();
        UpdateLockStatus();
    }

    /// <summary>
    /// Reads the unlock flag fresh from GameData on each call. The two object lists are toggled
    /// opposite to each other. The price label shows the ammo price when the weapon is unlocked and
    /// the unlock price when it is locked.
    /// </summary>
    void UpdateLockStatus()
    {
        var unlock = gdata.IsWeaponUnlock(weapon);
        foreach (var item in lockStatusInfo)
        {
            item.SetActive(!unlock);
        }
        foreach (var item in unlockStatusInfo)
        {
            item.SetActive(unlock);
        }
        if(unlock)
        {
            coinNumberUI.text = coinNumber.ToString();
            ammoItemBg.color = unlockStatusBgColor;
        }
        else
        {
            coinNumberUI.text = buyUnlockCoinNumber.ToString();
            ammoItemBg.color = lockStatusBgColor;
        }
    }

    /// <summary>
    /// Stops at the first failed check, showing its message and the error sound. The coin check
    /// comes first. Having exactly the price in coins passes.
    /// </summary>
    bool CheckBtnEnable()
    {
        if(coinNumber > gdata.GameCoin)
        {
            shopCtrl.UpdateMessage("msg_notEnoughCoin", false);
            audioMgr.Play(buyAmmoErrorSound);
            return false;
        }
        WeaponData wd;
        if(SceneManager.GetActiveScene().name == "game")
        {
            wd = MonoSingleton<WeaponMgr>.Instance.allWeapons[weapon];
        }
        else
        {
            wd = MonoSingleton<FrontPage>.Instance.allWeapons[weapon];
        }
        // A negative LoadedMax means loaded and reserve bullets both count against CarryMax.
        // Example: CarryMax 100, loaded 10, remain 85, bundle 10 gives 105 and is refused. With a
        // non-negative LoadedMax only remain counts, so 95 passes.
        if(wd.cfg.LoadedMax < 0)
        {
            if(wd.loadedBullet + wd.remainBullet + itemNumber > wd.cfg.CarryMax)
            {
                shopCtrl.UpdateMessage("msg_notCarryMore", false);
                audioMgr.Play(buyAmmoErrorSound);
                return false;
            }
        }
        else
        {
            if(wd.remainBullet + itemNumber > wd.cfg.CarryMax)
            {
                shopCtrl.UpdateMessage("msg_notCarryMore", false);
                audioMgr.Play(buyAmmoErrorSound);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Coins are deducted only after CheckBtnEnable passes, so a refused purchase changes nothing.
    /// </summary>
    public void OnBuyBtnClick()
    {
        if(CheckBtnEnable())
        {
            shopCtrl.UpdateMessage("msg_itemPurchased", true);
            gdata.GameCoin -= coinNumber;

            // 统计数据添加
            gdata.SetHistoryRecordAdd(HistoryRecordType.CoinSpend, coinNumber);

            // In the game scene bullets go through WeaponMgr. Elsewhere FrontPage's weapon data is
            // changed directly and then saved.
            if (SceneManager.GetActiveScene().name == "game")
            {
                MonoSingleton<WeaponMgr>.Instance.AddBullet(weapon, itemNumber, false);
            }
            else
            {
                MonoSingleton<FrontPage>.Instance.allWeapons[weapon].AddBullet(itemNumber, false);
                MonoSingleton<FrontPage>.Instance.SaveData();
            }

            // Passes true so this change is shown with the counter's effect, unlike the plain
            // refreshes from Initial and OnEnable.
            UpdateNowNumberUI(true);
            audioMgr.Play(buyAmmoSound);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BuyAmmo:" + weapon);
        }
    }

    /// <summary>
    /// Does nothing if the weapon is already unlocked. The unlock price is checked the same way as
    /// the ammo price.
    /// </summary>
    public void OnBuyUnlockBtnClick()
    {
        if(!gdata.IsWeaponUnlock(weapon))
        {
            if(buyUnlockCoinNumber > gdata.GameCoin)
            {
                shopCtrl.UpdateMessage("msg_notEnoughCoin", false);
                audioMgr.Play(buyAmmoErrorSound);
            }
            else
            {
                shopCtrl.UpdateMessage("msg_weaponUnlock", true);
                gdata.GameCoin -= buyUnlockCoinNumber;

                // 统计数据添加
                gdata.SetHistoryRecordAdd(HistoryRecordType.CoinSpend, buyUnlockCoinNumber);
                gdata.SetHistoryRecordAdd(HistoryRecordType.WeaponUnlockCount, 1);

                // SetWeaponUnlock must come before UpdateLockStatus, which reads the unlock flag
                // back from GameData to switch the row's look and price.
                gdata.SetWeaponUnlock(weapon);
                UpdateLockStatus();
                if (SceneManager.GetActiveScene().name == "game")
                {
                    var ingamemgr = MonoSingleton<InGameMgr>.Instance;
                    // In the game scene, InGameMgr is told about the unlock only while its InGame
                    // flag is set.
                    if (ingamemgr.InGame)
                    {
                        ingamemgr.OnUnlockWeapon(weapon);
                    }
                }
                else
                {
                    MonoSingleton<FrontPage>.Instance.OnUnlockWeapon(weapon);
                    gdata.Save();
                }

                audioMgr.Play(buyAmmoSound);
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("WeaponUnlock:" + weapon);
            }
        }
    }

    /// <summary>
    /// In the game scene, a weapon with negative LoadedMax shows only loadedBullet, and any other
    /// weapon shows only remainBullet.
    /// </summary>
    void UpdateNowNumberUI(bool enableEffect = false)
    {
        WeaponData wd;
        if (SceneManager.GetActiveScene().name == "game")
        {
            wd = MonoSingleton<WeaponMgr>.Instance.allWeapons[weapon];
            // 无限子弹的要特殊处理
            nowNumberUI.SetNumber(wd.cfg.LoadedMax < 0 ? wd.loadedBullet : wd.remainBullet, enableEffect);
        }
        else
        {
            // Outside the game scene the shown count is loaded plus remaining bullets.
            wd = MonoSingleton<FrontPage>.Instance.allWeapons[weapon];
            nowNumberUI.SetNumber(wd.loadedBullet + wd.remainBullet, enableEffect);
        }
    }

}
