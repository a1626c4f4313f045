// Stand-in for Soomla's unity3d-store item types (Soomla.Store): IStoreAssets, virtual items, purchase types, MarketItem.
using System.Collections.Generic;

namespace Soomla.Store {
	public interface IStoreAssets {
		int GetVersion();
		VirtualCurrency[] GetCurrencies();
		VirtualGood[] GetGoods();
		VirtualCurrencyPack[] GetCurrencyPacks();
		VirtualCategory[] GetCategories();
	}

	public class MarketItem {
		public string ProductId;
		public double Price;
		public string MarketPriceAndCurrency;
		public string MarketCurrencyCode;
		public long MarketPriceMicros;

		public MarketItem(string productId, double price) {
			ProductId = productId;
			Price = price;
		}
	}

	/// <summary>
	/// This stub's purchase type is empty, so nothing can be bought through it, while in Soomla the
	/// purchase type is what starts the purchase of its item.
	/// </summary>
	public abstract class PurchaseType {
	}

	public class PurchaseWithMarket : PurchaseType {
		public MarketItem MarketItem;

		public PurchaseWithMarket(string productId, double price) {
			MarketItem = new MarketItem(productId, price);
		}

		public PurchaseWithMarket(MarketItem marketItem) {
			MarketItem = marketItem;
		}
	}

	public abstract class VirtualItem {
		public string Name;
		public string Description;
		public string ItemId;

		protected VirtualItem(string name, string description, string itemId) {
			Name = name;
			Description = description;
			ItemId = itemId;
		}
	}

	public class VirtualCurrency : VirtualItem {
		public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId) {
		}
	}

	public abstract class PurchasableVirtualItem : VirtualItem {
		public PurchaseType PurchaseType;

		protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId) {
			PurchaseType = purchaseType;
		}
	}

	public class VirtualCurrencyPack : PurchasableVirtualItem {
		public int CurrencyAmount;
		public string CurrencyItemId;

		public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType) {
			CurrencyAmount = currencyAmount;
			CurrencyItemId = currencyItemId;
		}
	}

	public abstract class VirtualGood : PurchasableVirtualItem {
		protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType) {
		}
	}

	public class VirtualCategory {
		public string Name;
		public List<string> GoodItemIds;

		public VirtualCategory(string name, List<string> goodItemIds) {
			Name = name;
			GoodItemIds = goodItemIds;
		}
	}
}
