/*
 * A banner source that forwards show and hide calls to a native Android integrator created with
 * the current activity, and keeps its own shown flag; destroying the ad only hides it, and Dispose
 * does nothing.
 */
using Utility.Random;
using UnityEngine;

namespace Ads
{
	public class InApperAdsServer : IAdBannerController, IHaveWeight
	{
		private const double WEIGHT = 40;
		private bool active;

		private AndroidJavaObject ServerIntegrator;

		//-------------------------------------------------
		double IHaveWeight.Weight => WEIGHT;

		public AD_TYPE AdsType {
			get { return AD_TYPE.INAPPERSERVER; }
		}


		public InApperAdsServer()
		{
			InitServer();
		}
		private void InitServer()
		{
			// The integrator is created once per instance, from the constructor.
			if (ServerIntegrator == null) {
				ServerIntegrator =
					new AndroidJavaObject("com.unityinapperadssdk.UnityIntegrator", AndroidActivity.getCurrentActivity());
			}
		}

		public void ShowBanner()
		{
			active = true;
			if (ServerIntegrator != null) {
				ServerIntegrator.Call("ShowBanner");
			}
		}

		public void HideBanner()
		{
			active = false;
			if (ServerIntegrator != null) {
				ServerIntegrator.Call("HideBanner");
			}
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
