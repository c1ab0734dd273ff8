/*
 * A banner source backed by one static native Android integrator that every instance shares. Each
 * instance holds its own server, slot, refresh time and weight. Showing hides whatever banner is
 * up, re-initializes the integrator with this instance's settings and records this instance as the
 * shown source.
 */
using Utility.Random;
using UnityEngine;

namespace Ads
{
	public class WebBasedAdsServer : IAdBannerController, IHaveWeight
	{
		private static AndroidJavaObject promotionServerIntegrator =
			new AndroidJavaObject("com.cookiebringer.adsintegrator.integrator.PromotionIntegratorToUnity", AndroidActivity.getCurrentActivity());

		private static WebBasedAdsServer shownServer;

		private bool   active;
		private int    _retention;
		private double weight        = 20;
		private string ServerUrl     = string.Empty;
		private string SlotId        = string.Empty;
		private int    RefreshTime   = 30000;
		//-------------------------------------------------

		double IHaveWeight.Weight => weight;

		//-------------------------------------------------

		public AD_TYPE AdsType {
			get { return AD_TYPE.FAKE_SERVER; }
		}

		//-------------------------------------------------
		public WebBasedAdsServer(string ServerUrl, string SlotId, int RefreshTime, double Weight)
		{
			weight          = Weight;
			this.ServerUrl  = ServerUrl;
			this.SlotId     = SlotId;
			this.RefreshTime = RefreshTime;

			var elapsedTime      = System.DateTime.Now - new System.DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
			var elapsedSeconds   = Mathf.FloorToInt((float) elapsedTime.TotalSeconds);
			// Days since first run: seconds since the Unix epoch minus the saved first_run value,
			// divided with integer division by 60, 60 and 24. Example: a difference of 200000
			// seconds gives 3333, then 55, then 2 days.
			_retention    = Mathf.FloorToInt((elapsedSeconds - SettingsManager.GetInt("first_run")) / 60 / 60 / 24);
		}

		//-------------------------------------------------

		private void InitServer()
		{
			promotionServerIntegrator.Call("InitPromotionIntegrator",ServerUrl, SlotId, RefreshTime, _retention);
		}
		//-------------------------------------------------

		public void ShowBanner()
		{
			// Hiding first clears the active flag of the source shown before, then the integrator
			// is pointed at this source's settings.
			HideBanner();
			InitServer();
			active = true;
			shownServer = this;
			promotionServerIntegrator.Call("ShowBanner");
		}

		public void HideBanner()
		{
			// The shared integrator hides whichever source's banner it shows, so that source is
			// no longer active either.
			if (shownServer != null) {
				shownServer.active = false;
			}
			shownServer = null;
			active = false;
			promotionServerIntegrator.Call("HideBanner");
		}

		public void DestroyAd()
		{
			HideBanner();
		}

		public bool isActive()
		{
			return active;
		}

		public void Dispose()
		{
		}
	}
}
