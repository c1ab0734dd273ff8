/*
 * Wraps the mobile ads SDK's banner, interstitial and rewarded-video APIs behind the three ad
 * interfaces AdsManager uses. The banner is created and loaded when shown and destroyed when
 * hidden, so each showing loads it anew. An interstitial is replaced by a freshly loaded one right
 * after it is shown. The rewarded video uses the SDK's shared instance. Its events reach a stored
 * callback and mute or restore music, and Dispose detaches those handlers.
 */
using System;
using GoogleMobileAds.Api;
using UnityEngine;
using Utility.Random;

namespace Ads {
	public class ManagerAdMob : IAdBannerController, Fullscreens.IAdFullscreenController, RewardedVideo.IAdRewardedVideoController, IHaveWeight
	{
		private const           double                 WEIGHT              = 50;
		/// <summary>
		/// Callback for the current rewarded video; it starts as a no-op so the reward handler can
		/// call it without a null check.
		/// </summary>
		private Action<bool>   OnAdRewarded        = (success) => {};
		//-----------------------
		private        bool            active;
		private        InterstitialAd         interstitial;
		private        BannerView             bannerView;
		private        string                 InterstitialAdUnitId      = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";
		private        string                 BannerAdUnitId            = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";
		private        string                 RewardVideoAdUnitId       = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";
		/// <summary>
		/// The SDK's single shared rewarded-video object; every ManagerAdMob subscribes to the same
		/// events on it.
		/// </summary>
		private        RewardBasedVideoAd     rewardBasedVideo          = RewardBasedVideoAd.Instance;

		//-------------------------------------------------

		double IHaveWeight.Weight => WEIGHT;

		public AD_TYPE AdsType {
			get { return AD_TYPE.ADMOB; }
		}

		//-------------------------------------------------

		public ManagerAdMob(string BannerAdUnitId, string InterstitialAdUnitId, string RewardVideoAdUnitId, bool LoadRewardVideo = false)
		{
			this.BannerAdUnitId          = BannerAdUnitId;
			this.InterstitialAdUnitId    = InterstitialAdUnitId;
			this.RewardVideoAdUnitId     = RewardVideoAdUnitId;
			// Without the flag, nothing loads until PreloadRewardVideo or RequestInterstitial is
			// called.
			if (LoadRewardVideo) {
				PreloadRewardVideo();
				RequestInterstitial();
			}

			//---------------------------------
			rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
			rewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
			rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
		}

		public void Dispose()
		{
			rewardBasedVideo.OnAdRewarded -= HandleRewardBasedVideoRewarded;
			rewardBasedVideo.OnAdOpening -= HandleRewardBasedVideoOpened;
			rewardBasedVideo.OnAdClosed -= HandleRewardBasedVideoClosed;
		}

		//--------------------------------------------------Reward video-----------------------------------------

		public void PreloadRewardVideo()
		{
			AdRequest request = new AdRequest.Builder().Build();
			rewardBasedVideo.LoadAd(request, RewardVideoAdUnitId);
		}

		public void ResetRewardVideoCallback()
		{
			OnAdRewarded = (success) => {};
		}

		public bool IsRewardVideoLoaded()
		{
			return rewardBasedVideo.IsLoaded();
		}
		//------------------------------------------------Interstitial-------------------------------------------

		public bool IsFullScreenLoaded()
		{
			return interstitial != null && interstitial.IsLoaded();
		}

		public void RequestInterstitial()
		{
			// The interstitial object is reused across loads until DestroyInterstitial clears it.
			if (interstitial == null) {
				interstitial = new InterstitialAd(InterstitialAdUnitId);
			}

			// Create an empty ad request.
			AdRequest request = new AdRequest.Builder().Build();

			// Load the interstitial with the request.
			interstitial.LoadAd(request);
		}

		public void ShowRewardVideo(Action<bool> OnAdRewarded)
		{
			if (rewardBasedVideo.IsLoaded()) {
				// The callback is stored only when a video is ready; it runs from the reward
				// event, not here.
				this.OnAdRewarded = OnAdRewarded;
				rewardBasedVideo.Show();
			} else {
				OnAdRewarded = (success) => {};
			}
		}

		private void HandleRewardBasedVideoRewarded(object sender, Reward args)
		{
			// After receiving true, the callback is reset so a later reward cannot reach the
			// previous caller.
			OnAdRewarded(true);
			ResetRewardVideoCallback();
		}

		private void HandleRewardBasedVideoOpened(object sender, EventArgs args)
		{
			// Music is muted while the video plays; on close, the saved mute setting is restored
			// rather than the music simply being unmuted.
			MusicPlayer.Instance.Mute(true);
		}

		private void HandleRewardBasedVideoClosed(object sender, EventArgs args)
		{
			MusicPlayer.Instance.Mute(SettingsManager.GetBoolean(SettingsManager.isMusicMuted));
		}

		public void ShowInterstitial()
		{
			if (interstitial != null && interstitial.IsLoaded()) {
				interstitial.Show();
				// An interstitial shows once: the used one is destroyed and a new one is loaded right
				// after showing so one is ready next time.
				DestroyInterstitial();
				RequestInterstitial();
			}
		}


		public void DestroyInterstitial()
		{
			if (interstitial != null) {
				interstitial.Destroy();
				interstitial = null;
			}
		}

		//------------------------------------------------Banner-------------------------------------------

		private void RequestBanner()
		{
			if (bannerView == null) {
				// Smartphones get the standard banner size and larger screens the leaderboard
				// size; both sit at the bottom.
				if(ScreenSizeHelper.isSmartphone()) {
					bannerView = new BannerView(BannerAdUnitId, AdSize.Banner, AdPosition.Bottom);
				} else {
					bannerView = new BannerView(BannerAdUnitId, AdSize.Leaderboard, AdPosition.Bottom);
				}

				AdRequest request = new AdRequest.Builder().Build();
				bannerView.LoadAd(request);
			}
		}

		private void _ShowBanner()
		{
			RequestBanner();
			// active becomes true only when a view exists to show.
			if (bannerView != null) {
				active = true;
				bannerView.Show();
			}
		}

		private void _DestroyBanner()
		{
			if (bannerView != null) {
				bannerView.Destroy();
				bannerView = null;
			}
		}

		private void _Hide()
		{
			if (bannerView != null) {
				active = false;
				bannerView.Hide();
			}
		}

		public void ShowBanner()
		{
			_ShowBanner();
		}

		public void HideBanner()
		{
			// Hiding also destroys the view, so the next ShowBanner creates and loads a new one.
			_Hide();
			_DestroyBanner();
		}

		public void DestroyAd()
		{
			active = false;
			_DestroyBanner();
		}

		public	bool isActive()
		{
			return active;
		}
	}
}
