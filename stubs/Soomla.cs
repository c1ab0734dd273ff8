// Stand-in for the Soomla store plug-in (Soomla, Soomla.Store), outside code that cannot be had here: a
// small working replacement written from the game's calls. It keeps the store's items, keeps balances in
// PlayerPrefs and raises the store's events as it acts. Its billing part, MarketBilling, answers unpaid: a
// market purchase is cancelled (or fails with a store error while the device is offline) and a restore
// finds nothing, unless a test's own call pays for a purchase or raises a refund.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Soomla
{
	public static class SoomlaUtils
	{
		public static void LogError(string tag, string message) => Debug.LogError(tag + ": " + message);
	}
}

namespace Soomla.Store
{
	/// <summary>
	/// This stub keeps only the id, whereas the plug-in's items also keep their name and
	/// description.
	/// </summary>
	public class VirtualItem(string name, string description, string itemId)
	{
		public readonly string ID = itemId;
		public string ItemId => ID;
	}

	public class VirtualCurrency(string name, string description, string itemId) : VirtualItem(name, description, itemId);

	public class PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType) : VirtualItem(name, description, itemId)
	{
		public readonly PurchaseType PurchaseType = purchaseType;
	}

	public class VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
		: PurchasableVirtualItem(name, description, itemId, purchaseType)
	{
		public readonly int CurrencyAmount = currencyAmount;
		public readonly string CurrencyItemId = currencyItemId;
	}

	public abstract class VirtualGood(string name, string description, string itemId, PurchaseType purchaseType) : PurchasableVirtualItem(name, description, itemId, purchaseType);
	public class LifetimeVG(string name, string description, string itemId, PurchaseType purchaseType) : VirtualGood(name, description, itemId, purchaseType);
	public class SingleUseVG(string name, string description, string itemId, PurchaseType purchaseType) : VirtualGood(name, description, itemId, purchaseType);
	public class SingleUsePackVG(string name, string description, string itemId, PurchaseType purchaseType) : VirtualGood(name, description, itemId, purchaseType);
	public class EquippableVG(string name, string description, string itemId, PurchaseType purchaseType) : LifetimeVG(name, description, itemId, purchaseType);
	public class UpgradeVG(string name, string description, string itemId, PurchaseType purchaseType) : LifetimeVG(name, description, itemId, purchaseType);

	public class VirtualCategory(string name, List<string> itemIds);

	public abstract class PurchaseType;

	/// <summary>
	/// The price is dropped here, whereas the plug-in's market item exposes it.
	/// </summary>
	public class MarketItem(string productId, double price)
	{
		public readonly string ProductId = productId;
	}

	public class PurchaseWithMarket(string productId, double price) : PurchaseType
	{
		public readonly MarketItem MarketItem = new MarketItem(productId, price);
	}

	public class PurchaseWithVirtualItem(string targetItemId, int amount) : PurchaseType
	{
		public readonly string TargetItemId = targetItemId;
		public readonly int Amount = amount;
		public VirtualItem AssociatedItem => StoreInfo.GetItemByItemId(TargetItemId);
	}

	public interface IStoreAssets
	{
		VirtualCurrency[] GetCurrencies();
		VirtualGood[] GetGoods();
		VirtualCurrencyPack[] GetCurrencyPacks();
	}

	public class VirtualItemNotFoundException(string itemId) : Exception("no item " + itemId);
	public class InsufficientFundsException(string itemId) : Exception("too few " + itemId);

	public static class StoreEvents
	{
		public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
		public static Action<PurchasableVirtualItem> OnMarketRefund, OnMarketPurchaseCancelled, OnMarketPurchaseStarted, OnItemPurchaseStarted;
		public static Action<PurchasableVirtualItem, string> OnItemPurchased;
		public static Action<EquippableVG> OnGoodEquipped, OnGoodUnEquipped;
		public static Action<VirtualGood, UpgradeVG> OnGoodUpgrade;
		public static Action OnBillingSupported, OnBillingNotSupported, OnRestoreTransactionsStarted, OnSoomlaStoreInitialized;
		public static Action<VirtualGood, int, int> OnGoodBalanceChanged;
		public static Action<VirtualCurrency, int, int> OnCurrencyBalanceChanged;
		public static Action<bool> OnRestoreTransactionsFinished;
		public static Action<int> OnUnexpectedStoreError;
		public static Action<List<MarketItem>> OnMarketItemsRefreshFinished;
	}

	public static class SoomlaStore
	{
		public static void Initialize(IStoreAssets storeAssets)
		{
			StoreInfo.SetStoreAssets(storeAssets);
			StoreEvents.OnBillingSupported?.Invoke();
			StoreEvents.OnSoomlaStoreInitialized?.Invoke();
		}

		public static void RefreshInventory() => MarketBilling.Restore();

		public static void RefreshMarketItems()
		{
			var marketItems = StoreInfo.VirtualItems.Values.OfType<PurchasableVirtualItem>().Select(item => item.PurchaseType).OfType<PurchaseWithMarket>();
			StoreEvents.OnMarketItemsRefreshFinished?.Invoke(marketItems.Select(purchase => purchase.MarketItem).ToList());
		}
	}

	public static class StoreInfo
	{
		public static Dictionary<string, VirtualItem> VirtualItems = new Dictionary<string, VirtualItem>();
		static Dictionary<string, PurchasableVirtualItem> itemsByProductId = new Dictionary<string, PurchasableVirtualItem>();

		internal static void SetStoreAssets(IStoreAssets assets)
		{
			VirtualItems = assets.GetCurrencies().Concat<VirtualItem>(assets.GetGoods()).Concat(assets.GetCurrencyPacks()).ToDictionary(item => item.ItemId);
			itemsByProductId = VirtualItems.Values.OfType<PurchasableVirtualItem>().ToDictionary(ProductId);
		}

		// A coin-priced item has no market product, so its item id stands for one.
		internal static string ProductId(PurchasableVirtualItem item) => (item.PurchaseType as PurchaseWithMarket)?.MarketItem.ProductId ?? item.ItemId;

		public static VirtualItem GetItemByItemId(string itemId) => VirtualItems.GetValueOrDefault(itemId);

		public static PurchasableVirtualItem GetPurchasableItemWithProductId(string productId) => itemsByProductId.GetValueOrDefault(productId);
	}

	public static class StoreInventory
	{
		const string BALANCE = "store.balance.";

		static VirtualItem Find(string itemId) => StoreInfo.GetItemByItemId(itemId) ?? throw new VirtualItemNotFoundException(itemId);

		public static int GetItemBalance(string itemId) => PlayerPrefs.GetInt(BALANCE + Find(itemId).ItemId);

		public static void GiveItem(string itemId, int amount)
		{
			var item = Find(itemId);
			if (item is VirtualCurrencyPack pack) {
				GiveItem(pack.CurrencyItemId, pack.CurrencyAmount * amount);
			} else {
				SetBalance(item, item is LifetimeVG ? 1 : GetItemBalance(itemId) + amount);
			}
		}

		public static void TakeItem(string itemId, int amount) => SetBalance(Find(itemId), GetItemBalance(itemId) - amount);

		static void SetBalance(VirtualItem item, int balance)
		{
			int added = balance - GetItemBalance(item.ItemId);
			PlayerPrefs.SetInt(BALANCE + item.ItemId, balance);
			if (item is VirtualCurrency currency) {
				StoreEvents.OnCurrencyBalanceChanged?.Invoke(currency, balance, added);
			} else if (item is VirtualGood good) {
				StoreEvents.OnGoodBalanceChanged?.Invoke(good, balance, added);
			}
		}

		public static void BuyItem(string itemId)
		{
			var pvi = (PurchasableVirtualItem) Find(itemId);
			if (pvi.PurchaseType is PurchaseWithVirtualItem price) {
				StoreEvents.OnItemPurchaseStarted?.Invoke(pvi);
				if (GetItemBalance(price.TargetItemId) < price.Amount) {
					throw new InsufficientFundsException(price.TargetItemId);
				}
				TakeItem(price.TargetItemId, price.Amount);
				GiveItem(itemId, 1);
				StoreEvents.OnItemPurchased?.Invoke(pvi, "");
			} else {
				MarketBilling.Purchase(pvi);
			}
		}
	}

	/// <summary>
	/// The market's billing service: it answers unpaid. Only a test's own call to PayNextPurchase makes
	/// the next purchase of that product paid, and only a test's own call to Refund refunds one.
	/// </summary>
	public static class MarketBilling
	{
		const string OWNED = "billing.owned.";
		public const int BILLING_UNAVAILABLE = 3;
		static readonly HashSet<string> paid = new HashSet<string>();

		public static void PayNextPurchase(string productId) => paid.Add(productId);

		public static void Refund(string productId)
		{
			PlayerPrefs.SetInt(OWNED + productId, 0);
			StoreEvents.OnMarketRefund?.Invoke(StoreInfo.GetPurchasableItemWithProductId(productId));
		}

		internal static void Purchase(PurchasableVirtualItem pvi)
		{
			string productId = StoreInfo.ProductId(pvi);
			StoreEvents.OnMarketPurchaseStarted?.Invoke(pvi);
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				StoreEvents.OnUnexpectedStoreError?.Invoke(BILLING_UNAVAILABLE);
			} else if (!paid.Remove(productId)) {
				Debug.Log("billing: " + productId + " not paid");
				StoreEvents.OnMarketPurchaseCancelled?.Invoke(pvi);
			} else {
				// Consumables are used up, so the market keeps only the others for a restore.
				if (!(pvi is SingleUseVG || pvi is VirtualCurrencyPack)) {
					PlayerPrefs.SetInt(OWNED + productId, 1);
				}
				StoreEvents.OnMarketPurchase?.Invoke(pvi, "", new Dictionary<string, string>());
				StoreInventory.GiveItem(pvi.ItemId, 1);
				StoreEvents.OnItemPurchased?.Invoke(pvi, "");
			}
		}

		internal static void Restore()
		{
			StoreEvents.OnRestoreTransactionsStarted?.Invoke();
			foreach (var pvi in StoreInfo.VirtualItems.Values.OfType<PurchasableVirtualItem>()) {
				if (PlayerPrefs.GetInt(OWNED + StoreInfo.ProductId(pvi)) == 1 && StoreInventory.GetItemBalance(pvi.ItemId) == 0) {
					StoreInventory.GiveItem(pvi.ItemId, 1);
				}
			}
			StoreEvents.OnRestoreTransactionsFinished?.Invoke(true);
		}
	}
}
