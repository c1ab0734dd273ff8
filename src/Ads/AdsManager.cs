/*
 * Chooses and rotates banner ads among several sources, and passes interstitial and rewarded-video
 * requests to one ad-network controller. One persistent instance is set in Awake and builds the
 * source list in Start. The static entry points forward to that instance and check for a null
 * Instance first. Showing a banner picks a source at random and starts a coroutine that, every 30
 * seconds, hides all sources and shows the next one in list order. A no-ads purchase, or a game
 * scene showing certain picture sets, blocks banners and interstitials. Granting the purchase
 * tears down the banners, the interstitial and the rotation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Ads.Fullscreens;
using Ads.RewardedVideo;
using DLC;
using DLC.Purchases;
using Soomla.Store;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utility.Random;

namespace Ads
{
	public class AdsManager : MonoBehaviour
	{
		//-----------------------public-----------------------
		public static AdsManager Instance;
		/// <summary>
		/// When false, showing, hiding and rotating banners, DisposeBanners and the disposal in
		/// OnDestroy do nothing; interstitial and rewarded-video calls ignore it.
		/// </summary>
		public bool        AdsEnabled = true;
		//-----------------------private -----------------------
		private readonly WeightedRandomList<IAdBannerController> adsStorageList = new WeightedRandomList<IAdBannerController>();
		/// <summary>
		/// Both controller fields are set to the same AdMob controller in Start and stay null
		/// before it.
		/// </summary>
		private IAdFullscreenController  fullscreenController;
		private IAdRewardedVideoController  RewardedVideoController;
		private static bool              isNoAdsPurchasedimmediatly      = false;
		public static  Action<bool>      OnNoAdsPurchasedAction;
		private        bool              isUpdaterStarted                = false;
		/// <summary>
		/// Index of the source the next rotation step shows; it wraps to 0 after the last one.
		/// </summary>
		private        int               activeBannerIndex               = 0;
		/// <summary>
		/// Seconds between rotation steps; web sources receive the same period as 30000
		/// milliseconds.
		/// </summary>
		private const  int               BANNER_REFRESH_TIME             = 30;

		//---------------------------------Properties--------------------------

		public static bool isNoAdsPurchased {
			// True when the no-ads item is owned, or when the game scene shows a picture set that
			// counts as ad-free.
			get { return IsOnlyNoAdsPurchased || IsPackagesWithinADS; }
		}

		public static bool IsPackagesWithinADS {
			get { return IsMyImages || IsEmbededPackage; }
		}

		public static bool IsOnlyNoAdsPurchased {
			get {
				try {
					// Convert.ToBoolean turns any nonzero balance into true; an exception from the
					// store is logged and counts as not purchased.
					return Convert.ToBoolean(StoreInventory.GetItemBalance(GoodOldPuzzlesStore.NO_ADS.ItemId));
				} catch (Exception exception) {
					Debug.LogException(exception);
					return false;
				}
			}
		}

		public static bool IsMyImages {
			get { return isPictureSetExistAndGameRun && Content.GetActivePictureSet().IsMyImages; }
		}

		public static bool IsEmbededPackage {
			// Matches one bundled picture set by a fixed alias.
			get { return isPictureSetExistAndGameRun && Content.GetActivePictureSet().Alias == "JuicyFruits"; }
		}

		private static bool isPictureSetExistAndGameRun {
			// Both picture-set checks need a loaded set and the scene named game; in any other
			// scene neither set counts as ad-free.
			get { return Content.GetActivePictureSet() != null && SceneManager.GetActiveScene().name.Equals("game"); }
		}

		private bool AnyAdsActive {
			get {
				// True if any source reports its banner as shown; _ShowBanner uses this so it does
				// not stack a second banner.
				return adsStorageList.Find(item => item.isActive()) != null;
			}
		}

		private void Awake()
		{
			// Only the first instance survives scene loads; a later copy destroys its whole
			// GameObject at once, so Instance keeps pointing at the first.
			if (Instance != null) {
				DestroyImmediate(this.gameObject);
			} else {
				DontDestroyOnLoad(this.gameObject);
				Instance = this;
			}
		}

		//-------------------------------------------------------------------------------------------------------------

		private void Start()
		{
			// Each string set configures one web source from its server, slot and weight keys;
			// with no sets, one default web source with weight 20 is used.
			if (Content.Instance.StringSetsStorage.Count > 0) {

				foreach (var stringSets in Content.Instance.StringSetsStorage.Values) {
					var webServerAdsInfo = new WebServerAdsInfo(stringSets);
					adsStorageList.Add(new WebBasedAdsServer(webServerAdsInfo.Server, webServerAdsInfo.Slot, BANNER_REFRESH_TIME * 1000, webServerAdsInfo.Weight));
				}

			} else {
				adsStorageList.Add(new WebBasedAdsServer("http://ads.example:8083/android",
				                                  "studio_apps", BANNER_REFRESH_TIME * 1000, 20));
			}

			// One AdMob controller serves as a banner source, the interstitial controller and the
			// rewarded-video controller; passing true preloads a video and an interstitial right
			// away.
			var adsAdmob = new ManagerAdMob(Constants.AdmobBannerAdUnitId,
			                          Constants.ADMOB_INTERSTITIAL_ADUNIT_ID, Constants.REWARD_VIDEO_ADMOB_ADUNIT_ID, true);
			fullscreenController  = adsAdmob;
			RewardedVideoController = adsAdmob;
			adsStorageList.Add(adsAdmob);
			// Cross-promo and the native in-app source are added last, so list order, and with it
			// rotation order, ends with them.
			adsStorageList.Add(new CrossPromoAds());
			adsStorageList.Add(new InApperAdsServer());
		}

		private void OnLevelWasLoaded(int level)
		{
		}

		private void OnDestroy()
		{
			if (!AdsEnabled) {
				return;
			}

			// The AdMob controller is both in the list and in the two fields, so its Dispose runs
			// three times; removing handlers that are already gone has no effect.
			foreach (var item in adsStorageList) {
				item.Dispose();
			}

			if (fullscreenController != null) {
				fullscreenController.Dispose();
			}

			if (RewardedVideoController != null) {
				RewardedVideoController.Dispose();
			}
		}

		private void _HideBanners()
		{
			if (!AdsEnabled) {
				return;
			}

			foreach (var adsController in adsStorageList) {
				adsController.HideBanner();
			}
		}

		private void _UpdateBannerVisibility()
		{
			if (!AdsEnabled) {
				return;
			}

			// A single source has nothing to rotate, so its banner stays as it is. Example: with 5
			// sources and index 4, source 4 is shown and the index wraps to 0.
			if (adsStorageList.Count > 1) {

				// Hiding every source first keeps only one banner on screen, since the web sources
				// share one native banner.
				_HideBanners();

				if (adsStorageList[activeBannerIndex] != null) {
					Debug.LogFormat("CURRENT BANNER TO SHOW = {0}", adsStorageList[activeBannerIndex].AdsType);

					adsStorageList[activeBannerIndex].ShowBanner();
				}
				activeBannerIndex = (activeBannerIndex + 1 < adsStorageList.Count) ? activeBannerIndex + 1 : 0;
			}
		}

		private void _DestroyBannerUpdater()
		{
			// Clears everything the ad flow holds: the loaded interstitial, every banner and the
			// rotation; resetting the flag lets a later _ShowBanner start the coroutine again.
			if (fullscreenController != null) {
				fullscreenController.DestroyInterstitial();
			}
			_HideBanners();

			foreach (var adsController in adsStorageList) {
				adsController.DestroyAd();
			}

			StopAllCoroutines();
			isUpdaterStarted = false;
		}

		//-------------------------------------------------------------------------------------------------------------

		private void OnNoAdsPurchased()
		{
			if (OnNoAdsPurchasedAction != null) {
				// Listeners are told before the banners are torn down; the argument passed is
				// always false here.
				OnNoAdsPurchasedAction(false);
			}

			_DestroyBannerUpdater();
		}

		private IEnumerator UpdateBannersVisibilityCorutine()
		{
			// The banner just shown stays for the first period; then the sources take turns.
			while (true) {
				yield return new WaitForSeconds(BANNER_REFRESH_TIME);
				_UpdateBannerVisibility();
			}
		}

		//-------------------------Banner Block------------------
		private void _HideBanner()
		{
			// Stopping the coroutine first keeps the rotation from bringing a banner back after
			// the hide.
			StopAllCoroutines();
			isUpdaterStarted = false;

			Instance._HideBanners();
		}

		private void _ShowBanner()
		{
			// Nothing happens while a banner is up or when no sources exist, so repeated calls do
			// not stack banners.
			if (AnyAdsActive || adsStorageList.Count == 0)
				return;//Already show ADS no need to show more

			if (AdsEnabled) {

				if (isNoAdsPurchased || Instance == null) {
					return;
				}

				// The random pick only chooses the first banner; later turns follow
				// activeBannerIndex, which does not track this pick.
				IAdBannerController adsController = adsStorageList.GetRandom();
				if (adsController == null || adsController.isActive())
					return;

				Debug.LogFormat("CURRENT BANNER TO SHOW = {0}", adsController.AdsType);
				adsController.ShowBanner();
				// The flag keeps the rotation coroutine to a single running copy until a hide or
				// teardown stops it.
				if (!isUpdaterStarted) {
					isUpdaterStarted = true;
					StartCoroutine(UpdateBannersVisibilityCorutine());
				}
			}
		}

		//------------------------------------------------------------


		public static void ShowBanner()
		{
			if (Instance != null && !isNoAdsPurchased) {
				Instance._ShowBanner();
			}
		}

		public static void RemoveBannerAndUpdateShowBanners(IAdBannerController bannerController)
		{
			if (Instance != null) {
				// Removing a source and then hiding and showing again restarts the rotation and
				// draws a new first banner from the sources that remain.
				Instance.adsStorageList.Remove(bannerController);
				// The turn goes back to the first source when the shorter list ends before it.
				if (Instance.activeBannerIndex >= Instance.adsStorageList.Count) {
					Instance.activeBannerIndex = 0;
				}
				Instance._HideBanner();
				Instance._ShowBanner();
			}
		}

		public static void DisposeBanners()
		{
			if (Instance != null && !isNoAdsPurchased) {
				// Unlike _DestroyBannerUpdater, this leaves the interstitial and the rotation
				// coroutine in place.
				Instance._DestroyBanners();
			}
		}

		private void _DestroyBanners()
		{
			if (!AdsEnabled) {
				return;
			}

			foreach (var adsController in adsStorageList) {
				adsController.DestroyAd();
			}
		}


		//-----------------------InterstitialBlock------------------------------------

		public static void RequestInterstital()
		{
			if (!isNoAdsPurchased && Instance != null && Instance.fullscreenController != null) {
				Instance.fullscreenController.RequestInterstitial();
			}
		}

		//-----------------------RewardedVideo------------------------------------
		public static void PreloadRewardedVideo()
		{
			if (Instance != null && Instance.RewardedVideoController != null) {
				Instance.RewardedVideoController.PreloadRewardVideo();
			}
		}

		public static bool IsRewardedVideoLoaded()
		{
			return Instance != null && Instance.RewardedVideoController != null && Instance.RewardedVideoController.IsRewardVideoLoaded();
		}

		public static void ShowRewardedVideo(Action<bool> onRewardedVideoCallback)
		{
			if (Instance != null && IsRewardedVideoLoaded() && Instance.RewardedVideoController != null ) {
				Instance.RewardedVideoController.ShowRewardVideo(onRewardedVideoCallback);
			}
			// A new video is requested after every call, whether or not one was shown, so the next
			// one can be ready.
			PreloadRewardedVideo();
		}
		//------------------------------------------------------------

		public static bool IsFullscreenLoaded()
		{
			return Instance != null && Instance.fullscreenController != null && Instance.fullscreenController.IsFullScreenLoaded();
		}

		public static void ShowInterstitial()
		{
			if (Instance != null && Instance.fullscreenController != null && !isNoAdsPurchased) {
				Instance.fullscreenController.ShowInterstitial();
			}
		}
		//-----------------------HideBaners--------------------------------------

		public static void HideBanner()
		{
			if (Instance != null) {
				Instance._HideBanner();
			}
		}

		//-------------------------------------------------------------------------------------

		public static void GiveNoAdsItemToUser()
		{
			isNoAdsPurchasedimmediatly = true;
			// The item is granted only when the user is not already ad-free, so repeated calls do
			// not raise the balance.
			if (!isNoAdsPurchased) {

                Debug.Log("GiveNoAdsItemToUser ");

				StoreInventory.GiveItem(GoodOldPuzzlesStore.NO_ADS.ItemId, 1);
                RectTransformChanger.СhangePosition();
			}

			if (Instance != null) {
                // Teardown runs even when the item was already owned.
                Instance.OnNoAdsPurchased();
			}
		}


		/// <summary>
		/// Holds one web source's settings read from a string set; missing keys leave Server and
		/// Slot null and Weight 0.
		/// </summary>
		class WebServerAdsInfo
		{
			public string Slot;
			public string Server;
			public double Weight;

			public WebServerAdsInfo(StringSets stringSets)
			{
				if (stringSets.Items.ContainsKey("slot")) {
					Slot = stringSets.Items["slot"];
				}

				if (stringSets.Items.ContainsKey("server")) {
					Server = stringSets.Items["server"];
				}

				if (stringSets.Items.ContainsKey("weight")) {
					// The invariant culture makes "1,000.5" read as 1000.5 on any device; a failed
					// parse leaves Weight at 0.
					Double.TryParse(stringSets.Items["weight"], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out Weight);
				}
			}
		}

	}
}
