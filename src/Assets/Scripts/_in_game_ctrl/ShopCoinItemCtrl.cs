/*
 * A coin-pack row: Initial fills its icon, coin amount, price text, bonus badge and button label,
 * and a click plays "click" and hands the stored product id to ShopCtrl.BuyItem.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopCoinItemCtrl : MonoBehaviour
{
    [SerializeField]
    Image coinIconUI;
    [SerializeField]
    Text coinNumberUI;
    [SerializeField]
    Text realMoneyUI;
    [SerializeField]
    GameObject bonusObj;
    [SerializeField]
    Text bonusTextUI;
    [SerializeField]
    Text buyBtnText;
    [ReadOnly]
    [SerializeField]
    string productid;

    AudioMgr audioMgr;
    ShopCtrl shopCtrl;

    public void Initial(Sprite icon, int _coinNumber, string _realmoney, string _productid, int bonus, ShopCtrl _shop, string buyText)
    {
        audioMgr = AudioMgr.Instance;
        shopCtrl = _shop;

        productid = _productid;
        coinIconUI.sprite = icon;
        coinIconUI.SetNativeSize();
        coinNumberUI.text = _coinNumber.ToString();
        realMoneyUI.text = _realmoney;
        // A bonus of zero or less hides the badge and clears its text. A bonus of 15 shows "15%".
        if(bonus <= 0)
        {
            bonusObj.SetActive(false);
            bonusTextUI.text = string.Empty;
        }
        else
        {
            bonusObj.SetActive(true);
            bonusTextUI.text = bonus.ToString() + "%";
        }
        buyBtnText.text = buyText;
    }

    public void OnBuyBtnClick()
    {
        audioMgr.Play("click");
        // Passes an empty string as the second argument.
        shopCtrl.BuyItem(productid, string.Empty);
    }
}
