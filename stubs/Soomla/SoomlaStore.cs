// Stand-in for Soomla's unity3d-store services (SoomlaStore, StoreEvents, StoreInfo, StoreInventory): a billing that answers unpaid.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Soomla.Store {
	// Public fields, as Soomla has them: a test raises a purchase with StoreEvents.OnMarketPurchase(pack, "", new Dictionary<string, string>()).
	public static class StoreEvents {
		public static Action OnSoomlaStoreInitialized = delegate {};
		public static Action<List<MarketItem>> OnMarketItemsRefreshFinished = delegate {};
		public static Action<PurchasableVirtualItem> OnMarketPurchaseStarted = delegate {};
		public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase = delegate {};
		public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled = delegate {};
		public static Action<string> OnUnexpectedErrorInStore = delegate {};

		// Drops the handlers of objects destroyed without OnDisable (EngineLoop.Reset between tests).
		internal static void Prune() {
			foreach (FieldInfo f in typeof(StoreEvents).GetFields()) {
				Delegate d = (Delegate)f.GetValue(null);
				foreach (Delegate h in d.GetInvocationList()) {
					if (h.Target is UnityEngine.Object && (UnityEngine.Object)h.Target == null) d = Delegate.Remove(d, h);
				}
				f.SetValue(null, d);
			}
		}
	}

	public static class SoomlaStore {
		internal static IStoreAssets assets;

		public static void Initialize(IStoreAssets storeAssets) {
			assets = storeAssets;
			StoreEvents.Prune();
			Debug.Log("[Soomla] store initialized (no billing here)");
			StoreEvents.OnSoomlaStoreInitialized();
		}

		/// <summary>
		/// Empty in this stub, while Soomla's starts the in-app billing service in the background.
		/// </summary>
		public static void StartIabServiceInBg() {
		}

		public static void StopIabServiceInBg() {
		}

		// No market to ask: the market items stay unknown.
		public static void RefreshMarketItemsDetails() {
			Debug.Log("[Soomla] refresh market items: no market");
		}

		public static void BuyMarketItem(string productId, string payload) {
			Debug.Log("[Soomla] buy " + productId + ": not paid");
			StoreEvents.Prune();
			StoreEvents.OnMarketPurchaseCancelled(StoreInfo.GetPurchasableItemWithProductId(productId));
		}
	}

	public static class StoreInfo {
		public static PurchasableVirtualItem GetPurchasableItemWithProductId(string productId) {
			if (SoomlaStore.assets == null) return null;
			List<PurchasableVirtualItem> items = new List<PurchasableVirtualItem>(SoomlaStore.assets.GetCurrencyPacks());
			items.AddRange(SoomlaStore.assets.GetGoods());
			foreach (PurchasableVirtualItem item in items) {
				PurchaseWithMarket pwm = item.PurchaseType as PurchaseWithMarket;
				if (pwm != null && pwm.MarketItem.ProductId == productId) return item;
			}
			return null;
		}
	}

	public static class StoreInventory {
		/// <summary>
		/// Does nothing here, so no balance changes, while Soomla's removes the amount from the
		/// item's balance.
		/// </summary>
		public static void TakeItem(string itemId, int amount) {
		}
	}
}
