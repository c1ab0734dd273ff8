/*
 * A banner source that shows and hides an in-game cross-promotion view, builds that view from a
 * prefab on first use and tracks whether it is shown.
 */
using Game.UI;
using UnityEngine;
using Utility.Random;

namespace Ads
{
	public class CrossPromoAds : IAdBannerController, IHaveWeight
	{
		private bool                   active;
		private SectionBanner          cachedCrossPromoBannerView;
		private const  double                   WEIGHT = 30;
		//-------------------------------------------------

		private SectionBanner crossPromoBannerView {
			get {
				// The view is created under the root game object the first time any member touches
				// it.
				if (cachedCrossPromoBannerView == null) {

					cachedCrossPromoBannerView = NGUITools.AddChild(ServiceLocator.RootGameObject, PrefabsManager.LoadPrefab(PrefabsManager.PREFABS_FEATURES.CROSS_PROMO_BANNER_VIEW)).GetComponent<SectionBanner>();
				}

				return cachedCrossPromoBannerView;
			}
		}

		//-------------------------------------------------

		public double Weight {
			get {
				HideBanner();
				// Reading the weight builds the view if needed and hides it; a view without
				// banners gets weight 0.
				return (!crossPromoBannerView.ContainsBanners) ? 0 : WEIGHT;
			}
		}

		public AD_TYPE AdsType {
			get { return AD_TYPE.CROSS_PROMO; }
		}

		public void ShowBanner()
		{
			active = true;
			crossPromoBannerView.gameObject.SetActive(true);
		}

		public void HideBanner()
		{
			active = false;
			crossPromoBannerView.gameObject.SetActive(false);
		}

		public void DestroyAd()
		{
			// A destroyed view compares equal to null, so the next access builds a new one.
			active = false;
			NGUITools.Destroy(crossPromoBannerView.gameObject);
		}

		public bool isActive()
		{
			return active;
		}

		public void Dispose()
		{
			DestroyAd();
		}
	}
}
