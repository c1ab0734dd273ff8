/*
 * Logs a purchase event carrying the item id through FlurryReporter, and does nothing while its
 * instance is null.
 */
using System.Collections.Generic;
using Soomla.Store;

namespace Assets.Scripts.Shared.Statistics
{
	public static class Statistics
	{
		public static void TrackPurchaseEvent(PurchasableVirtualItem pvi)
		{
			if (FlurryReporter.Instance != null) {
				FlurryReporter.Instance.LogEvent("purchase", new Dictionary<string, string> { { "item", pvi.ItemId } });
			}
		}
	}
}
