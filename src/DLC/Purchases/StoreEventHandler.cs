/*
 * Turns Soomla store events into game effects: granting bundle contents and bonus coins,
 * refreshing picture set state, reporting balances to the server, and closing the loading overlay
 * that StartPurchase opens. The constructor subscribes the instance's handlers, and static Action
 * fields pass purchase, cancel, balance and restore results on to other code. A completed purchase
 * flows from onItemPurchased into _purchaseBundle, which gives the bundled items, waits in a
 * coroutine until their balances appear, then runs _purchaseItem on each. The same bundle path
 * runs silently for owned bundles when a restore finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Soomla;
using Soomla.Store;
using UnityEngine;
using Game.UI;
using Assets.Scripts.Shared.Engine.UI;
using Fabric.Crashlytics;
using Assets.Scripts.Shared.Socialization;
using Assets.Scripts.Shared.Statistics;

namespace DLC.Purchases
{
    public class StoreEventHandler 
    {
        /// <summary>
        /// Static hooks invoked by the handlers below. Each call site checks for null, so leaving
        /// them unset is allowed.
        /// </summary>
        public static Action<string, int> OnGoodBalanceChangedAction;
        public static Action<bool> OnStoreTransactionsRestorationCompleted;
        public static Action<string> OnItemPurchased;
        public static Action<string> OnPurchasedCancel;

        /// <summary>
        /// Every instance adds its own handlers to the static StoreEvents, so two instances would
        /// run each handler twice per event.
        /// </summary>
        public StoreEventHandler()
        {
            StoreEvents.OnMarketPurchase += onMarketPurchase;
            StoreEvents.OnMarketRefund += onMarketRefund;
            StoreEvents.OnMarketPurchaseCancelled += onMarketPurchaseCancelled;
            StoreEvents.OnItemPurchased += onItemPurchased;
            StoreEvents.OnGoodEquipped += onGoodEquipped;
            StoreEvents.OnGoodUnEquipped += onGoodUnequipped;
            StoreEvents.OnGoodUpgrade += onGoodUpgrade;
            StoreEvents.OnBillingSupported += onBillingSupported;
            StoreEvents.OnBillingNotSupported += onBillingNotSupported;
            StoreEvents.OnMarketPurchaseStarted += onMarketPurchaseStarted;
            StoreEvents.OnItemPurchaseStarted += onItemPurchaseStarted;
            StoreEvents.OnGoodBalanceChanged += onGoodBalanceChanged;
            StoreEvents.OnCurrencyBalanceChanged += onCurrencyBalanceChanged;
            StoreEvents.OnRestoreTransactionsStarted += onRestoreTransactionsStarted;
            StoreEvents.OnSoomlaStoreInitialized += onSoomlaStoreInitialized;
            StoreEvents.OnRestoreTransactionsFinished += onRestoreTransactionsFinished;
            StoreEvents.OnUnexpectedStoreError += onUnexpectedStoreError;
            StoreEvents.OnMarketItemsRefreshFinished += onMarketItemsRefreshFinished;
        }

        /// <summary>
        /// For market purchases this returns the market product id. For coin purchases it returns
        /// the id of the paying currency, so the magnet yields the COIN item id. Any other purchase
        /// type gives null.
        /// </summary>
        private static string getVirtualItemProductID(PurchasableVirtualItem pvi)
        {
            if (pvi.PurchaseType is PurchaseWithMarket)
                return (pvi.PurchaseType as PurchaseWithMarket).MarketItem.ProductId;
            else if (pvi.PurchaseType is PurchaseWithVirtualItem)
                return (pvi.PurchaseType as PurchaseWithVirtualItem).AssociatedItem.ItemId;
            return null;
        }

        /// <summary>
        /// Opens a loading overlay that stays up until a purchase, cancel, refund or store error
        /// handler removes it.
        /// </summary>
        public static void StartPurchase(string productID)
        {
            NavigationController.PushViewControllerPopUp(new LoadingOverlayViewController());
            Debug.Log("StartPurchase " + productID);
            // The caller passes a market product id, which is mapped to the store item id that
            // BuyItem expects.
            PurchasableVirtualItem purchasableVirtualItem = StoreInfo.GetPurchasableItemWithProductId(productID);
            StoreInventory.BuyItem(purchasableVirtualItem.ItemId);
        }

        static void removeLoadingOverlayView()
        {
            // It pops only when the overlay is on top, so the repeated calls from onMarketPurchase
            // and then onItemPurchased do nothing once the overlay is gone.
            if (NavigationController.TopViewController is LoadingOverlayViewController)
                NavigationController.PopViewController();
        }

        public void onMarketItemsRefreshFinished(List<MarketItem> items)
        {
            Debug.Log("Market Refressh items finished");
        }

        public void onUnexpectedStoreError(int errorCode)
        {
            SoomlaUtils.LogError("StoreEventHandler", "error with code: " +  errorCode);
            removeLoadingOverlayView();
        }

        public void onMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra)
        {
            Debug.Log("onMarketPurchase " + pvi.ItemId);
            removeLoadingOverlayView();
        }

        public void onMarketPurchaseCancelled(PurchasableVirtualItem pvi)
        {
            Debug.Log("onMarketPurchaseCancelled " + pvi.ItemId);
            removeLoadingOverlayView();
            // Listeners get the store item id, not the market product id.
            if (OnPurchasedCancel != null) OnPurchasedCancel(pvi.ItemId);
        }

        public void onMarketRefund(PurchasableVirtualItem pvi)
        {
            Debug.Log("onMarketRefund " + pvi.ItemId);
            // Removes one unit of the refunded item from the local inventory.
            StoreInventory.TakeItem(pvi.ItemId, 1);
            removeLoadingOverlayView();
        }

        public void onItemPurchased(PurchasableVirtualItem pvi, string payload)
        {
            // Persists the flag that isAnyProductPurchased reads first.
            SettingsManager.SetBoolean("any_product_purchased", true);
            string productID = getVirtualItemProductID(pvi);
            ServerManager.SendPurchaseEvent(productID);
            Debug.Log("PURCHASED : " + productID);
            // isPurchased is true, so every trading item of a matching bundle is given, whether or
            // not it is restorable.
            _purchaseBundle(pvi, false, true);
            // The item is processed with silent false when the active picture set is the image of
            // the day or has its files found; otherwise, including when no set is active, it is
            // processed with silent true.
            if (Content.GetActivePictureSet() != null && (Content.GetActivePictureSet().IsImageOfTheDay || Content.GetActivePictureSet().FilesFound))
            {
                _purchaseItem(pvi, false, true);
            }else _purchaseItem(pvi, true);
            Statistics.TrackPurchaseEvent(pvi);
            removeLoadingOverlayView();
            if (OnItemPurchased != null) OnItemPurchased(pvi.ItemId);
        }

        /// <summary>
        /// Re-grants the contents of every bundle whose trading item is already owned. It is called
        /// after a restore finishes.
        /// </summary>
        public void onContentLoaded()
        {        
            foreach(StoreBundle bundle in Content.Bundles.Values)
            {            
                if(StoreInventory.GetItemBalance(bundle.TradingItem.ItemID) > 0)
                {
                    // silent is true and isPurchased is false, so only restorable bundled items
                    // are given again.
                    _purchaseBundle(bundle.TradingItem.ProductID, true);
                }
            }
        }

        /// <summary>
        /// Resolves a market product id to its store item, then takes the restore path with
        /// isPurchased false.
        /// </summary>
        private void _purchaseBundle(string productID, bool silent)
        {
            PurchasableVirtualItem pvi = StoreInfo.GetPurchasableItemWithProductId(productID);
            _purchaseBundle(pvi, silent, false);
        }

        private void _purchaseBundle(PurchasableVirtualItem pvi, bool silent, bool isPurchased)
        {
            Debug.Log("_purchaseBundle " + pvi.ItemId + " silent " + silent);
            // Items that lead no bundle get no bundle processing here.
            StoreBundle bundle = Content.GetBundleByTradingItemID(pvi.ItemId);
            Debug.Log("bundle " + bundle);
            bool validated = true;
            if (bundle != null)
            {
                foreach (TradingItem item in bundle.TradingItems)
                {
                    // A fresh purchase gives every trading item; a restore gives only those that
                    // isItemCanRestore accepts.
                    if (isPurchased || GoodOldPuzzlesStore.isItemCanRestore(item.ProductID))
                    {
                        try
                        {
                            PurchasableVirtualItem bundledPVI = StoreInfo.GetPurchasableItemWithProductId(item.ProductID);
                            // One unit is added before _purchaseItem runs, so bundled goods are
                            // owned before any bonus coins and status updates happen.
                            StoreInventory.GiveItem(bundledPVI.ItemId, 1);
                            _purchaseItem(bundledPVI, silent, bundle.SuppressAutoload);
                        }
                        catch (Exception exception)
                        {
                            // A single failing item stops the waiting coroutine below from
                            // starting, while the remaining items are still given.
                            validated = false;
                            Crashlytics.RecordCustomException("Error item in bundle", exception.ToString(), new System.Diagnostics.StackTrace());
                        }
                    }
                }
                // The coroutine runs through ServiceLocator because this class is not a
                // MonoBehaviour.
                if(validated) ServiceLocator.StartCoroutineFunc(waitBundleItems(bundle, silent, isPurchased));
            }
        }

        /// <summary>
        /// Polls the inventory until every id in the bundle's ItemsID has a nonzero balance, then
        /// processes the trading items a second time. The loop has no cycle limit and ends only
        /// when that condition holds.
        /// </summary>
        IEnumerator waitBundleItems(StoreBundle bundle, bool silent, bool isPurchased)
        {
            Debug.Log("Start waiting bundle items " + bundle.BundleID);
            int waitingCyclesCount = 0;
            // A null ItemsID is treated as empty, which ends the loop after the first wait.
            var bundleItems = (bundle.ItemsID != null) ? new List<string>(bundle.ItemsID) : new List<string>();

            bool allItemsPurchased = true;
            do
            {
                waitingCyclesCount++;
                // The do-while waits at least once before the first check, giving the GiveItem
                // calls time to reach the balances.
                yield return new WaitForSeconds(0.01f);
                allItemsPurchased = true;
                foreach (string itemId in bundleItems)
                {
                    // Zero-balance items hold the loop only when they must arrive: on a fresh
                    // purchase, or when they are restorable. For example, with a restorable item
                    // at 0 and another at 1, the loop keeps polling.
                    if (StoreInventory.GetItemBalance(itemId) == 0 && (isPurchased || GoodOldPuzzlesStore.isItemCanRestore(itemId)))
                    {
                        allItemsPurchased = false;
                    }
                }
            } while (!allItemsPurchased);
            Debug.Log("All items purchased " + bundle.BundleID + " for " + waitingCyclesCount + " cycles");
            purchaseItemBundle(bundle, silent);
        }

        /// <summary>
        /// Runs _purchaseItem again on each trading item once their balances are confirmed.
        /// </summary>
        private void purchaseItemBundle(StoreBundle bundle, bool silent)
        {
            try
            {
                foreach (TradingItem item in bundle.TradingItems)
                {
                    PurchasableVirtualItem bundledPVI = StoreInfo.GetPurchasableItemWithProductId(item.ProductID);
                    _purchaseItem(bundledPVI, silent, bundle.SuppressAutoload);
                }
            }
            catch (Exception exception)
            {
                // An exception stops the remaining items, and it is recorded rather than thrown
                // out of the coroutine.
                Crashlytics.RecordCustomException("Error item in bundle", exception.ToString(), new System.Diagnostics.StackTrace());
            }
        }

        /// <summary>
        /// Applies side effects by item id, then refreshes the matching picture set.
        /// </summary>
        private void _purchaseItem(PurchasableVirtualItem pvi, bool silent, bool autoload = true)
        {
            if (GoodOldPuzzlesStore.GetCurrencyPacksDict().ContainsKey(pvi.ItemId))
            {
                // Buying any coin pack also grants the no-ads item through AdsManager.
                Ads.AdsManager.GiveNoAdsItemToUser();
            }
            // Contains is a substring test, so any item id that embeds NO_ADS_ID also earns the
            // 5000 bonus coins.
            if (pvi.ItemId.Contains(GoodOldPuzzlesStore.NO_ADS_ID))
            {
                StoreInventory.GiveItem(GoodOldPuzzlesStore.COIN.ItemId, GoodOldPuzzlesStore.ADDITIONAL_COINS_COUNT_FOR_NO_ADS_PURCHASE); 
            }
            // Adds 2000 bonus coins for any item id containing MY_IMAGES_ID.
            if (pvi.ItemId.Contains(GoodOldPuzzlesStore.MY_IMAGES_ID))
            {
                StoreInventory.GiveItem(GoodOldPuzzlesStore.COIN.ItemId, GoodOldPuzzlesStore.ADDITIONAL_COINS_COUNT_FOR_MY_IMAGES_ID_PURCHASE);
            }
            string productID = getVirtualItemProductID(pvi);
            // For the market goods in GoodOldPuzzlesStore the product id equals the item id, so
            // this lookup finds the same set as the one in onGoodBalanceChanged.
            UpdatePictureSetState(productID);
        }

        void UpdatePictureSetState(string productID)
        {
            try
            {
                PictureSet pictureSet = Content.GetPictureSetByProductID(productID);
                // Ids that belong to no picture set, such as the COIN id returned for the magnet,
                // are skipped.
                if (pictureSet != null)
                {
                    pictureSet.UpdateStatus();
                    // Lets the open store view redraw package states after the status change.
                    if (StoreViewController.UpdatePackageStateAction != null) StoreViewController.UpdatePackageStateAction();
                    Debug.Log("\t\t\t" + pictureSet.Alias);
                    Debug.Log("Set: " + pictureSet.Name + " new status " + pictureSet.Status + " with balance: " + StoreInventory.GetItemBalance(pictureSet.ProductID));
                }
            }
            catch (Exception exception)
            {
                // Failures are logged so that a bad set does not break the purchase handler that
                // called this.
                Debug.LogException(exception);
            }
        }

        public void onGoodEquipped(EquippableVG good)
        {
            Debug.Log("onGoodEquipped " + good);
        }

        public void onGoodUnequipped(EquippableVG good)
        {
            Debug.Log("onGoodUnequipped " + good);
        }

        public void onGoodUpgrade(VirtualGood good, UpgradeVG currentUpgrade)
        {
            Debug.Log("onGoodUpgrade " + good);
        }

        public void onBillingSupported()
        {
            Debug.Log("onBillingSupported");
        }

        public void onBillingNotSupported()
        {
            Debug.Log("onBillingNotSupported");
        }

        public void onMarketPurchaseStarted(PurchasableVirtualItem pvi)
        {
            Debug.Log("onMarketPurchaseStarted " + pvi.ID);
        }

        public void onItemPurchaseStarted(PurchasableVirtualItem pvi)
        {
            Debug.Log("onItemPurchaseStarted " + pvi.ID);
        }

        public void onCurrencyBalanceChanged(VirtualCurrency virtualCurrency, int balance, int amountAdded)
        {
            Debug.Log("onCurrencyBalanceChanged " + virtualCurrency.ItemId + "balance " + balance);
            // Changes made while offline are not reported to the server here.
            if (InternetStatus.IsInternetAvailable)
            {
                if (virtualCurrency.ItemId.Equals(GoodOldPuzzlesStore.COIN.ItemId))
                    ServerManager.TrackUserCoins(amountAdded);
                ServerManager.ChangeBalance(balance, CurrencyRewardManager.CurrentPiggyBankBalance);
            }
        }

        public void onGoodBalanceChanged(VirtualGood good, int balance, int amountAdded)
        {
            Debug.Log("onGoodBalanceChanged " + good.ItemId + " balance " + balance);
            // Picture set state is refreshed only while the good is owned, but listeners are told
            // about every change, including a drop to 0.
            if (balance >= 1) UpdatePictureSetState(good.ItemId);
            if (OnGoodBalanceChangedAction != null) OnGoodBalanceChangedAction(good.ItemId, balance);
        }

        public void onRestoreTransactionsStarted()
        {
            Debug.Log("onRestoreTransactionsStarted");
        }

        public void onRestoreTransactionsFinished(bool success)
        {
            Debug.Log("Restore transactions finished");
            // Owned bundles are re-granted even when success is false, before listeners hear the
            // result.
            onContentLoaded();        
            if (OnStoreTransactionsRestorationCompleted != null) OnStoreTransactionsRestorationCompleted(success);
        }

        public void onSoomlaStoreInitialized()
        {
            Debug.Log("onSoomlaStoreInitialized");
        }
    }
}
