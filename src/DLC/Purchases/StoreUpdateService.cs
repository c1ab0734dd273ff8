/*
 * Reinitializes the store with new GoodOldPuzzlesStore assets, or refreshes its market items.
 */
using Soomla.Store;

namespace DLC.Purchases
{
	public static class StoreUpdateService
	{
		public static void UpdateStore()
		{
			SoomlaStore.Initialize(new GoodOldPuzzlesStore());
		}

		public static void RefreshMarketItems()
		{
			SoomlaStore.RefreshMarketItems();
		}
	}
}
