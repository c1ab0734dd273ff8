/*
 * Both methods first update the store definitions, then either refresh market item details or
 * re-read owned purchases from the store.
 */
using Soomla.Store;

namespace DLC.Purchases
{
    public static class RestorePurchasesService
    {
        public static void RefreshVirtualItems()
        {
            StoreUpdateService.UpdateStore();
            StoreUpdateService.RefreshMarketItems();
        }

        public static void RestorePurchases()
        {
            StoreUpdateService.UpdateStore();
            SoomlaStore.RefreshInventory();
        }
    }
}
