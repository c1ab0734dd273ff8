using System;
using Utility.Random;

namespace Ads
{
	public enum AD_TYPE
	{
		ADMOB,
		CROSS_PROMO,
		FAKE_SERVER,
		INAPPERSERVER
	}

	/// <summary>
	/// One banner source of AdsManager, picked by its weight or in turn; only one shows at a time.
	/// </summary>
	public interface IAdBannerController : IHaveWeight, IDisposable
	{
		AD_TYPE AdsType { get; }
		void ShowBanner();
		void HideBanner();
		void DestroyAd();
		bool isActive();
	}
}

namespace Ads.Fullscreens
{
	public interface IAdFullscreenController : IDisposable
	{
		void RequestInterstitial();
		bool IsFullScreenLoaded();
		void ShowInterstitial();
		void DestroyInterstitial();
	}
}

namespace Ads.RewardedVideo
{
	public interface IAdRewardedVideoController : IDisposable
	{
		void PreloadRewardVideo();
		bool IsRewardVideoLoaded();
		void ShowRewardVideo(Action<bool> OnAdRewarded);
	}
}
