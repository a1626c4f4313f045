/*
 * Builds Soomla store assets: one coin currency plus a coin pack for each usable CSV row, all read
 * once in the constructor.
 */
using System.Collections.Generic;
using System.Globalization;
using Brivavan;
using Soomla.Store;

// The game's store: coin packs read from a CSV resource.
// Format (Configs/iab): header "itemid,coins,productid,price", then one coin pack a row, e.g. "coin_pack_1,1000,com.jalvarex.coin1000,0.99" (price in USD).
public class JalvarexIABAsset : IStoreAssets
{
    public const string COIN_ITEM_ID = "coin";

    /// <summary>
    /// Every pack credits this one currency through COIN_ITEM_ID.
    /// </summary>
    VirtualCurrency[] currencies = { new VirtualCurrency("Coin", string.Empty, COIN_ITEM_ID) };
    VirtualCurrencyPack[] packs;

    public JalvarexIABAsset(string resourcePath)
    {
        var list = new List<VirtualCurrencyPack>();
        List<string[]> rows;
        if (CSVReader.LoadResource(resourcePath, out rows))
        {
            // Starts at 1 to skip the header row.
            for (int i = 1; i < rows.Count; i++)
            {
                var row = rows[i];
                // Rows with fewer than four cells or an empty item id, such as a blank line, are
                // skipped.
                if (row.Length < 4 || row[0].Length == 0)
                    continue;
                double price;
                // A price that does not parse becomes 0.
                double.TryParse(row[3], NumberStyles.Float, CultureInfo.InvariantCulture, out price);
                // The item id is also used as the pack's name; coins go through IntParse, so a bad
                // number gives 0 coins.
                list.Add(new VirtualCurrencyPack(row[0], string.Empty, row[0], Common.IntParse(row[1]), COIN_ITEM_ID,
                    new PurchaseWithMarket(row[2], price)));
            }
        }
        else
        {
            Log.W("Load " + resourcePath + " Fail!");
        }
        // After a failed load, packs is an empty array, not null.
        packs = list.ToArray();
    }

    public int GetVersion()
    {
        return 1;
    }

    public VirtualCurrency[] GetCurrencies()
    {
        return currencies;
    }

    public VirtualGood[] GetGoods()
    {
        // There are no goods or categories, so only the coin packs are sold.
        return new VirtualGood[0];
    }

    public VirtualCurrencyPack[] GetCurrencyPacks()
    {
        return packs;
    }

    public VirtualCategory[] GetCategories()
    {
        return new VirtualCategory[0];
    }
}
