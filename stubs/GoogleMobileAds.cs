// Stand-in for the Google Mobile Ads plug-in (GoogleMobileAds.Api), an ad service that cannot be had here
// and is not rebuilt: each call is logged, a load fills at once, an interstitial loads and shows only once,
// and a shown rewarded video raises opening, rewarded and closed in turn.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() => new AdRequest();
		}
	}

	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize("320x50"), Leaderboard = new AdSize("728x90");
		readonly string size;

		AdSize(string size)
		{
			this.size = size;
		}

		public override string ToString() => size;
	}

	public enum AdPosition
	{
		Bottom
	}

	public class Reward : EventArgs
	{
	}

	public class BannerView(string adUnitId, AdSize adSize, AdPosition position)
	{
		public void LoadAd(AdRequest request) => Log("loaded");
		public void Show() => Log("shown");
		public void Hide() => Log("hidden");
		public void Destroy() => Log("destroyed");
		void Log(string what) => Debug.Log("AdMob banner " + adSize + " " + position + " " + adUnitId + " " + what);
	}

	public class InterstitialAd(string adUnitId)
	{
		bool loaded, used;

		public void LoadAd(AdRequest request) => Log(!used, used ? "not loaded: already used" : "loaded");
		public bool IsLoaded() => loaded;
		public void Show() => Log(false, "shown");
		public void Destroy() => Log(false, "destroyed");

		void Log(bool loadedNow, string what)
		{
			used |= !loadedNow;
			loaded = loadedNow;
			Debug.Log("AdMob interstitial " + adUnitId + " " + what);
		}
	}

	public class RewardBasedVideoAd
	{
		public static readonly RewardBasedVideoAd Instance = new RewardBasedVideoAd();
		public event EventHandler<EventArgs> OnAdOpening, OnAdClosed;
		public event EventHandler<Reward> OnAdRewarded;
		bool loaded;

		public void LoadAd(AdRequest request, string adUnitId)
		{
			loaded = true;
			Debug.Log("AdMob rewarded video " + adUnitId + " loaded");
		}

		public bool IsLoaded() => loaded;

		public void Show()
		{
			loaded = false;
			Debug.Log("AdMob rewarded video shown");
			OnAdOpening?.Invoke(this, EventArgs.Empty);
			OnAdRewarded?.Invoke(this, new Reward());
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}
	}
}
