/*
 * Drives the ad code through the scene's text commands and checks what it logs. The areas covered
 * are a single manager, banners rotating every 30 seconds, dropped and disposed banner sources,
 * interstitials, rewarded videos, and how owning no-ads or playing some picture sets stops ads.
 * Each test starts from the freshly built scene that SceneTest gives it. Shown pulls the banner
 * types out of the slice of log that each Run returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ads;
using DLC;
using DLC.Purchases;
using GoogleMobileAds.Api;
using Soomla.Store;
using UnityEngine;
using Utility.Random;
using Xunit;

public class AdsTests : SceneTest
{
	/// <summary>
	/// The banner types expected over one full rotation, in order, starting with the first refresh
	/// after a banner is shown. FAKE_SERVER takes two of the five turns.
	/// </summary>
	static readonly string[] Sources = { "FAKE_SERVER", "FAKE_SERVER", "ADMOB", "CROSS_PROMO", "INAPPERSERVER" };

	[Fact]
	public void StartKeepsOneManagerAndPreloadsItsAds()
	{
		var manager = AdsManager.Instance;
		// Adding a second manager must leave Instance pointing at the first one.
		new GameObject("SecondAdsManager").AddComponent<AdsManager>();
		Assert.Same(manager, AdsManager.Instance);
		// Building the scene alone must already have loaded the rewarded video and the fullscreen
		// ad.
		Assert.Contains("AdMob rewarded video " + Constants.REWARD_VIDEO_ADMOB_ADUNIT_ID + " loaded", Log.ToString());
		Assert.True(AdsManager.IsFullscreenLoaded());
		Assert.Contains("UnityIntegrator.new", Log.ToString());
	}

	[Fact]
	public void ShowBannerShowsOneSourceUntilHidden()
	{
		// A second banner command while one is showing adds no new show.
		Assert.Single(Shown(Run("banner", "banner")));
		// The banner shown by this second banner command stays the only one after hide.
		Assert.Single(Shown(Run("hide", "banner")));
	}

	[Fact]
	public void BannersTakeTurnsEveryRefreshPeriodWhileShown()
	{
		Run("banner");
		// At 29 seconds the refresh period has not yet passed, so nothing new is shown.
		Assert.Empty(Shown(Run("wait 29")));
		// The extra second reaches 30. Adding four more 30-second waits gives five refreshes, one
		// for each entry of Sources.
		string log = Run("wait 1", "wait 30", "wait 30", "wait 30", "wait 30");
		Assert.Equal(Sources, Shown(log));
		// Besides the types' order, the two picture placements must also be logged in this order.
		Assert.True(log.IndexOf("puzzles_main") < log.IndexOf("puzzles_partner"));
		// Once hidden, no refresh fires, even over three whole periods.
		Assert.Empty(Shown(Run("hide", "wait 90")));
		// Two shows are expected: one when the banner comes up and one at the first refresh.
		Assert.Equal(2, Shown(Run("banner", "wait 30")).Length);
	}

	[Fact]
	public void DroppedSourceLeavesTheRotationAndDestroyDisposesEverySource()
	{
		// Disposed while the cross promotion shows, the sources let the next banner show; a drop after
		// the rotation's last turn leaves it going.
		Assert.Equal("CROSS_PROMO", Shown(Run("banner", "wait 30", "wait 30", "wait 30", "wait 30", "dispose")).Last());
		Assert.Single(Shown(Run("banner", "hide")));
		string log = Run("banner", "drop");
		// Takes the type name logged after "dropping", up to the end of that line.
		string dropped = log.Split("dropping ")[1].Split('\n')[0].Trim();
		// The banner's own show plus the one that replaces the dropped source.
		Assert.Equal(2, Shown(log).Length);
		var rest = Sources.ToList();
		// List.Remove drops only the first match, so dropping FAKE_SERVER still leaves its second
		// turn in the rotation.
		rest.Remove(dropped);
		// Skip(1) leaves out the show on banner. The four waits then give four turns, matching the
		// four remaining sources in any order.
		Assert.Equal(rest.OrderBy(type => type), Shown(Run("hide", "banner", "wait 30", "wait 30", "wait 30", "wait 30")).Skip(1).OrderBy(type => type));

		// Both dispose and quit must tear the sources down through NGUITools.Destroy.
		Assert.Contains("NGUITools.Destroy", Run("dispose"));
		Assert.Contains("NGUITools.Destroy", Run("quit"));
		// After quit, showing the rewarded video must no longer reach the code that mutes music.
		RewardBasedVideoAd.Instance.Show();
		Assert.DoesNotContain("music muted", Log.ToString());
	}

	[Fact]
	public void InterstitialShowsAndTheNextOneLoads()
	{
		string log = Run("interstitial", "interstitial");
		// Splitting on the shown message gives one more piece than there are matches, so two shows
		// give three pieces.
		Assert.Equal(2, log.Split(Constants.ADMOB_INTERSTITIAL_ADUNIT_ID + " shown").Length - 1);
		Assert.True(AdsManager.IsFullscreenLoaded());
		// Owning the no-ads item stops the interstitial from loading, so the command shows
		// nothing.
		AdsManager.GiveNoAdsItemToUser();
		log = Run("interstitial");
		Assert.Contains("interstitial loaded: False", log);
		Assert.DoesNotContain("shown", log);
		// Taking the item back through a refund lets interstitials show again.
		MarketBilling.Refund(GoodOldPuzzlesStore.NO_ADS_ID);
		Assert.Contains(" shown", Run("interstitial"));
	}

	[Fact]
	public void RewardedVideoRewardsOnceWithTheMusicMutedWhileItPlays()
	{
		var volumesWhenRewarded = new List<float>();
		// The callback records the listener volume at reward time, or -1 if no reward is given. A
		// single 0 means one reward, given while the music was muted.
		AdsManager.ShowRewardedVideo(rewarded => volumesWhenRewarded.Add(rewarded ? AudioListener.volume : -1));
		Assert.Equal(new[] { 0f }, volumesWhenRewarded);
		// The volume goes back to 1 once the video ends.
		Assert.Equal(1, AudioListener.volume);

		// With music muted in the settings, the volume stays at 0 after the video ends.
		SettingsManager.SetBoolean(SettingsManager.isMusicMuted, true);
		AdsManager.ShowRewardedVideo(rewarded => { });
		Assert.Equal(0, AudioListener.volume);
	}

	[Fact]
	public void PaidCoinPackGivesNoAdsOnceAndStopsEveryAd()
	{
		bool? noAdsAction = null;
		// Records the value passed to the no-ads callback. The test expects false even though the
		// item is granted.
		AdsManager.OnNoAdsPurchasedAction = value => noAdsAction = value;
		Run("banner");
		MarketBilling.PayNextPurchase("pokemon.puzzle.currency.coinpack1");
		string log = Run("buy pokemon.puzzle.currency.coinpack1", "wait 60");
		Assert.Equal(1, StoreInventory.GetItemBalance(GoodOldPuzzlesStore.NO_ADS_ID));
		// Buying the coin pack must grant one no-ads item and stop every ad, with no banner shown
		// over the 60-second wait.
		Assert.False(noAdsAction);
		Assert.Contains("BottomPanel moved to (0, -50, 0)", log);
		Assert.Contains(Constants.ADMOB_INTERSTITIAL_ADUNIT_ID + " destroyed", log);
		Assert.Contains("NGUITools.Destroy", log);
		Assert.Empty(Shown(log));

		// A second pack does not move the panel again, and the coin balance after both packs is
		// 1000.
		MarketBilling.PayNextPurchase("pokemon.puzzle.currency.coinpack1");
		Assert.DoesNotContain("moved", Run("buy pokemon.puzzle.currency.coinpack1"));
		Assert.Equal(1000, StoreInventory.GetItemBalance(GoodOldPuzzlesStore.COIN_CURRENCY_ITEM_ID));
	}

	[Fact]
	public void NoBannerWhileNoAdsIsOwnedOrAnAdFreeSetIsPlayedInTheGame()
	{
		// Merely making MyImages the active set does not block banners.
		Content.SetActivePictureSet("MyImages");
		Assert.Single(Shown(Run("banner", "hide")));
		// Playing the MyImages or JuicyFruits sets blocks the banner.
		Assert.Empty(Shown(Run("play MyImages", "banner", "play JuicyFruits", "banner")));
		// After Animals is played, banners come back.
		Assert.Single(Shown(Run("play Animals", "banner", "hide")));
		StoreInventory.GiveItem(GoodOldPuzzlesStore.NO_ADS_ID, 1);
		Assert.Empty(Shown(Run("banner")));
	}

	// Starts the scene again with these string sets in place of the shipped ones.
	void WithStringSets(Dictionary<string, StringSets> stringSets, Action test)
	{
		var shipped = Content.Instance.StringSetsStorage;
		try {
			Content.Instance.StringSetsStorage = stringSets;
			// Quits the running scene first so the rebuild reads the swapped storage.
			Application.Quit();
			Program.BuildScene();
			test();
		} finally {
			// Puts the shipped sets back even when the test throws. The scene is not rebuilt here,
			// so the next test's constructor does that.
			Content.Instance.StringSetsStorage = shipped;
		}
	}

	[Fact]
	public void WithoutStringSetsTheDefaultServerServes()
	{
		// With no string sets at all, the integrator starts from built-in server settings and a
		// 30000 period.
		WithStringSets(new Dictionary<string, StringSets>(), () =>
			Assert.Contains("InitPromotionIntegrator(http://ads.example:8083/android, studio_apps, 30000, 0)", Run("banner", "wait 30")));
	}

	[Fact]
	public void StringSetWithoutKeysOrWithAnUnparsableWeightIsNeverPicked()
	{
		// The weight cannot be parsed as a number, and the set has no other keys.
		var items = new Dictionary<string, string> { { "weight", "heavy" } };
		WithStringSets(new Dictionary<string, StringSets> { { "broken", new StringSets { Items = items } } }, () => {
			for (int i = 0; i < 40; i++) {
				// Forty rounds give the picker plenty of chances; the broken set must never
				// produce these two types.
				Assert.DoesNotContain(Shown(Run("banner", "hide")).Single(), new[] { "FAKE_SERVER", "CROSS_PROMO" });
			}
			// With no usable set, the integrator gets null for its server arguments.
			Assert.Contains("InitPromotionIntegrator(null, null, 30000", Run("banner", "wait 30"));
		});
	}

	/// <summary>
	/// Minimal IHaveWeight whose weight comes straight from the constructor argument.
	/// </summary>
	class Weighted(double weight) : IHaveWeight
	{
		public double Weight => weight;
	}

	[Fact]
	public void EmptyOrWeightlessListGivesNothing()
	{
		Assert.Null(new WeightedRandomList<Weighted>().GetRandom());
		// GetRandom returns null both for an empty list and for one whose weights are all zero.
		Assert.Null(new WeightedRandomList<Weighted> { new Weighted(0), new Weighted(0) }.GetRandom());
	}

	[Fact]
	public void GooglePlayLoginIsAskedOfTheNativePlugin()
	{
		// The gp command must ask the native status class and log the answer, which is False here.
		string log = Run("gp");
		Assert.Contains("UserStatusInGP.isUserLoginedToGP", log);
		Assert.Contains("logged in to Google Play: False", log);
	}
}
