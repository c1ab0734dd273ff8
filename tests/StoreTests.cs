/*
 * Checks the store wrapper through the scene: balance queries, what can be bought or restored, and
 * buying with coins or through the market. It also covers refunds, restores, bundles, store
 * errors, coin updates sent to the server, and analytics sessions. Market purchases fail as
 * cancelled unless MarketBilling.PayNextPurchase approves them first. Buying opens a loading
 * overlay, so several tests check NavigationController.TopViewController to see whether that
 * overlay closed.
 */
using System.Collections.Generic;
using Assets.Scripts.Shared.Engine.UI;
using Assets.Scripts.Shared.Socialization;
using DLC;
using DLC.Purchases;
using Game.UI;
using Soomla.Store;
using UnityEngine;
using Xunit;

public class StoreTests : SceneTest
{
	const string COIN = GoodOldPuzzlesStore.COIN_CURRENCY_ITEM_ID;
	const string MAGNET = GoodOldPuzzlesStore.MAGNET_POWER_UP_ID;
	const string NO_ADS = GoodOldPuzzlesStore.NO_ADS_ID;
	const string MY_IMAGES = GoodOldPuzzlesStore.MY_IMAGES_ID;
	const string QUAD = GoodOldPuzzlesStore.COINS_QUAD_REWARD_ITEM_ID;
	const string DOUBLE = GoodOldPuzzlesStore.COINS_DOUBLE_REWARD_ITEM_ID;

	/// <summary>
	/// Reads the balance straight from the inventory, bypassing the store wrapper.
	/// </summary>
	static int Balance(string itemId) => StoreInventory.GetItemBalance(itemId);

	// The content outlives a test, so a test that watches the set's status locks it first.
	static PictureSet LockedMyImages()
	{
		var myImages = Content.GetPictureSetByProductID(MY_IMAGES);
		myImages.Status = PictureSetStatus.Locked;
		return myImages;
	}

	[Fact]
	public void StoreHoldsTheAssetsFromTheStartAndAnswersQueries()
	{
		Assert.True(GoodOldPuzzlesStore.IsItemCurrencyPack("pokemon.puzzle.currency.coinpack6"));
		Assert.False(GoodOldPuzzlesStore.IsItemCurrencyPack(COIN));
		StoreInventory.GiveItem(COIN, 30);
		// Coins alone do not count as a purchased product; owning MyImages does.
		Assert.False(GoodOldPuzzlesStore.isAnyProductPurchased());
		StoreInventory.GiveItem(MY_IMAGES, 1);
		Assert.Equal(30, GoodOldPuzzlesStore.GetItemBalance(COIN));
		Assert.True(GoodOldPuzzlesStore.IsMyImagesPurchased());
		Assert.False(GoodOldPuzzlesStore.IsNoAdsPurchased());
		Assert.True(GoodOldPuzzlesStore.isAnyProductPurchased());
	}

	[Theory]
	[InlineData(COIN, true, false)]
	[InlineData(MAGNET, true, false)]
	[InlineData(NO_ADS, true, true)]
	[InlineData("no.such.item", false, false)]
	public void WhatCanBePurchasedAndRestored(string itemId, bool canPurchase, bool canRestore)
	{
		Assert.Equal(canPurchase, GoodOldPuzzlesStore.isItemCanPurchase(itemId));
		Assert.Equal(canRestore, GoodOldPuzzlesStore.isItemCanRestore(itemId));
		// For a restorable item, owning one stops any further purchase.
		if (canRestore) {
			StoreInventory.GiveItem(itemId, 1);
			Assert.False(GoodOldPuzzlesStore.isItemCanPurchase(itemId));
		}
	}

	[Fact]
	public void MagnetIsPaidWithCoinsAndRefusedWithTooFew()
	{
		string purchased = null;
		// Records the item id passed to the purchase event.
		StoreEventHandler.OnItemPurchased = itemId => purchased = itemId;
		StoreInventory.GiveItem(COIN, 25);
		string log = Run("buy " + MAGNET);
		// Starting from 25 coins, the magnet leaves 5, so it costs 20.
		Assert.Equal(5, Balance(COIN));
		Assert.Equal(1, Balance(MAGNET));
		Assert.Equal(MAGNET, purchased);
		// Paying with coins sends a purchase message for the coin item to the server.
		Assert.Contains("purchase " + COIN, ServerManager.Received);
		Assert.Contains("Flurry event purchase item=" + MAGNET, log);
		// A null top view means the loading overlay was closed.
		Assert.Null(NavigationController.TopViewController);
		Assert.True(GoodOldPuzzlesStore.isAnyProductPurchased());

		// With only 5 coins left, a second magnet fails, and both balances stay the same.
		Assert.Contains("InsufficientFundsException", Run("buy " + MAGNET));
		Assert.Equal(5, Balance(COIN));
		Assert.Equal(1, Balance(MAGNET));
	}

	[Fact]
	public void UnpaidMarketPurchaseIsCancelled()
	{
		string cancelled = null;
		StoreEventHandler.OnPurchasedCancel = itemId => cancelled = itemId;
		// No payment is approved beforehand, so the market cancels this purchase.
		Run("buy " + NO_ADS);
		Assert.Equal(NO_ADS, cancelled);
		Assert.Null(NavigationController.TopViewController);
		Assert.False(GoodOldPuzzlesStore.IsNoAdsPurchased());
	}

	[Fact]
	public void PaidNoAdsAndMyImagesBringBonusCoinsAndUnlockTheSet()
	{
		var myImages = LockedMyImages();
		// Each approval covers one purchase, so both buys below get paid.
		MarketBilling.PayNextPurchase(NO_ADS);
		MarketBilling.PayNextPurchase(MY_IMAGES);
		Run("buy " + NO_ADS, "buy " + MY_IMAGES);
		Assert.True(GoodOldPuzzlesStore.IsNoAdsPurchased());
		// Together the two purchases add 7000 bonus coins to a zero balance.
		Assert.Equal(5000 + 2000, Balance(COIN));
		Assert.Equal(PictureSetStatus.Purchased, myImages.Status);
	}

	[Fact]
	public void PaidBundleGivesItsContentsAndWaitsForThem()
	{
		var myImages = LockedMyImages();
		MarketBilling.PayNextPurchase(QUAD);
		string log = Run("buy " + QUAD);
		// The bundle grants one of each of its three contents.
		Assert.Equal(new[] { 1, 1, 1 }, new[] { Balance(QUAD), Balance(DOUBLE), Balance(MY_IMAGES) });
		Assert.Contains("All items purchased rewards_bundle", log);
		Assert.Equal(PictureSetStatus.Purchased, myImages.Status);
	}

	[Fact]
	public void UnknownProductLeavesTheOverlayUp()
	{
		// An unknown product throws, and nothing closes the overlay that buying opened.
		Assert.Contains("NullReferenceException", Run("buy no.such.product"));
		Assert.IsType<LoadingOverlayViewController>(NavigationController.TopViewController);
	}

	[Fact]
	public void RefundTakesTheItemBackAndRestoreThenFindsNothing()
	{
		MarketBilling.PayNextPurchase(NO_ADS);
		Run("buy " + NO_ADS);
		// The refund removes the item, and a later restore does not bring it back.
		MarketBilling.Refund(NO_ADS);
		Assert.False(GoodOldPuzzlesStore.IsNoAdsPurchased());
		Run("restore");
		Assert.False(GoodOldPuzzlesStore.IsNoAdsPurchased());
	}

	[Fact]
	public void StoreErrorIsLoggedAndClosesTheOverlay()
	{
		// Going offline makes billing unavailable, so the error handler logs the code and closes
		// the overlay.
		Application.internetReachability = NetworkReachability.NotReachable;
		Assert.Contains("StoreEventHandler: error with code: " + MarketBilling.BILLING_UNAVAILABLE, Run("buy " + NO_ADS));
		Assert.Null(NavigationController.TopViewController);
	}

	[Fact]
	public void RestoreGivesBackWhatWasPaidAndReappliesBundles()
	{
		bool? completed = null;
		StoreEventHandler.OnStoreTransactionsRestorationCompleted = success => completed = success;
		// Restoring with nothing bought still reports success.
		Run("restore");
		Assert.True(completed);
		Assert.Equal(0, Balance(QUAD));

		MarketBilling.PayNextPurchase(QUAD);
		Run("buy " + QUAD);
		foreach (var itemId in new[] { QUAD, DOUBLE, MY_IMAGES }) {
			// Takes the bundle's contents away by hand, so the restore below has to grant them
			// again.
			StoreInventory.TakeItem(itemId, 1);
		}
		completed = null;
		string log = Run("restore");
		Assert.True(completed);
		Assert.Contains("onSoomlaStoreInitialized", log);
		Assert.Equal(new[] { 1, 1, 1 }, new[] { Balance(QUAD), Balance(DOUBLE), Balance(MY_IMAGES) });

		// A refresh also goes through store initialization again.
		log = Run("refresh");
		Assert.Contains("onSoomlaStoreInitialized", log);
		Assert.Contains("Market Refressh items finished", log);
	}

	[Fact]
	public void CoinChangesReachTheServerOnlyWhileOnline()
	{
		// The piggy bank value here is included in the balance message sent to the server.
		SettingsManager.SetInt("piggy_bank_balance", 7);
		StoreInventory.GiveItem(COIN, 10);
		// One coin change sends two messages: the coin amount, then the balance with the piggy
		// bank.
		Assert.Equal(new[] { "coins 10", "balance 10 piggy bank 7" }, ServerManager.Received);
		Application.internetReachability = NetworkReachability.NotReachable;
		StoreInventory.GiveItem(COIN, 5);
		// While offline, giving more coins sends nothing, so the count stays at two.
		Assert.Equal(2, ServerManager.Received.Count);
	}

	[Fact]
	public void GoodBalanceChangeRefreshesItsSet()
	{
		var myImages = LockedMyImages();
		var changes = new List<(string, int)>();
		StoreEventHandler.OnGoodBalanceChangedAction = (itemId, balance) => changes.Add((itemId, balance));
		bool storeViewUpdated = false;
		StoreViewController.UpdatePackageStateAction = () => storeViewUpdated = true;
		// One grant must unlock the set, refresh the store view and fire a single balance event.
		StoreInventory.GiveItem(MY_IMAGES, 1);
		Assert.Equal(PictureSetStatus.Purchased, myImages.Status);
		Assert.True(storeViewUpdated);
		Assert.Equal(new[] { (MY_IMAGES, 1) }, changes);
	}

	[Fact]
	public void FlurryStartsOneSessionAndLogsEvents()
	{
		// A second reporter must not start a second session.
		new GameObject("SecondFlurryReporter").AddComponent<FlurryReporter>();
		Assert.Single(System.Text.RegularExpressions.Regex.Matches(Log.ToString(), "Flurry session started"));
		Assert.Contains("Flurry event level_done", Run("event level_done"));
		// An event passed as an object array is logged with the name hint.
		FlurryReporter.Instance.LogEvent(new object[] { "hint", "no parameters" });
		Assert.Contains("Flurry event hint", Log.ToString());
	}
}
