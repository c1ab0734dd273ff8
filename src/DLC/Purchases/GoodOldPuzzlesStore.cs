/*
 * Defines the in-app store catalogue for the Soomla store library, plus static helpers that answer
 * ownership questions about it. Soomla reads the catalogue through the IStoreAssets getters. These
 * return the static COIN currency, six coin packs, six goods and one category, all built by the
 * field initializers at the end of the class. The static helpers read balances from StoreInventory
 * and item kinds from StoreInfo, so their answers reflect real ownership only once the store is
 * initialized with these assets. StoreEventHandler uses the bonus coin constants and the pack
 * lookup when it grants purchased items.
 */
using Soomla.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DLC.Purchases
{
    /// <summary>
    /// Each getter returns a new array on every call, but its elements are the shared static
    /// objects. A change made to an item is therefore seen through every array and through the
    /// public static fields.
    /// </summary>
    public class GoodOldPuzzlesStore : IStoreAssets
    {
        // Picture Sets
        public const string MY_IMAGES_ID = "pokemon.puzzles.feature.myimages";
        /// <summary>
        /// Extra coins that StoreEventHandler._purchaseItem gives when the purchased item id
        /// contains MY_IMAGES_ID.
        /// </summary>
        public const int ADDITIONAL_COINS_COUNT_FOR_MY_IMAGES_ID_PURCHASE = 2000;

        public const string NO_ADS_ID = "pokemon.puzzles.feature.noads";
        /// <summary>
        /// Extra coins that StoreEventHandler._purchaseItem gives when the purchased item id
        /// contains NO_ADS_ID.
        /// </summary>
        public const int ADDITIONAL_COINS_COUNT_FOR_NO_ADS_PURCHASE = 5000;
        
        public const string COINS_DOUBLE_REWARD_ITEM_ID = "pokemon.puzzle.double.reward";
        public const string COINS_QUAD_REWARD_ITEM_ID = "pokemon.puzzle.quad.reward";

        /// <summary>
        /// Market prices passed to PurchaseWithMarket for the two reward multiplier goods.
        /// </summary>
        public const float COINS_DOUBLE_REWARD_COST = 0.99f;
        public const float COINS_QUAD_REWARD_COST = 4.99f;

        public const string COIN_CURRENCY_ITEM_ID = "puzzle.currency.coin";
        /// <summary>
        /// Price of the magnet in COIN units, charged through PurchaseWithVirtualItem rather than
        /// the market.
        /// </summary>
        public const int MAGNET_POWER_UP_COST = 20;

        //Powerups
        public const string MAGNET_POWER_UP_ID = "puzzle.powerups.magnet";
        public const string PIG_POWER_UP_ID = "pokemon.puzzles.powerup.pig";
        /// <summary>
        /// Market price of the single-use piggy bank good.
        /// </summary>
        public const float PIG_POWER_UP_COST = 2.99f;

        //Coins Packages ids
        private const string COIN_PACK1_NAME = "pokemon.puzzle.currency.coinpack1";
        /// <summary>
        /// Each pack id is used both as the store item id and as the market product id.
        /// </summary>
        private const string COIN_PACK2_NAME = "pokemon.puzzle.currency.coinpack2";
        private const string COIN_PACK3_NAME = "pokemon.puzzle.currency.coinpack3";
        private const string COIN_PACK4_NAME = "pokemon.puzzle.currency.coinpack4";
        private const string COIN_PACK5_NAME = "pokemon.puzzle.currency.coinpack5";
        private const string COIN_PACK6_NAME = "pokemon.puzzle.currency.coinpack6";        
        /// <summary>
        /// Appended to the pack count to form the pack's name and description, e.g. 500 + " coins"
        /// gives "500 coins".
        /// </summary>
        private const string COINS_SUFFICS = " coins";

        /// <summary>
        /// Number of COIN units credited when the matching pack is bought.
        /// </summary>
        private const int COIN_COUNT_PACK1 = 500;
        private const int COIN_COUNT_PACK2 = 1000;
        private const int COIN_COUNT_PACK3 = 5000;
        private const int COIN_COUNT_PACK4 = 10000;
        private const int COIN_COUNT_PACK5 = 25000;
        private const int COIN_COUNT_PACK6 = 40000;
        
        /// <summary>
        /// Market prices of the six packs, in the same order as the counts above.
        /// </summary>
        private const float COIN_PRICE_PACK1 = 1.99f;
        private const float COIN_PRICE_PACK2 = 2.99f;
        private const float COIN_PRICE_PACK3 = 12.99f;
        private const float COIN_PRICE_PACK4 = 24.99f;
        private const float COIN_PRICE_PACK5 = 69.99f;
        private const float COIN_PRICE_PACK6 = 99.99f;

        /// <summary>
        /// Cache filled on the first call to GetCurrencyPacksDict and null until then. Because it
        /// is public, code that assigns it replaces what later lookups see.
        /// </summary>
        public static Dictionary<string, VirtualCurrencyPack> currencyPacksDict;

        /// <summary>
        /// Reported to the store library through GetVersion.
        /// </summary>
        private int _version = 19;

        public GoodOldPuzzlesStore()
        {

        }

        public int GetVersion()
        {
            return _version;
        }

        public VirtualCurrency[] GetCurrencies()
        {
            // COIN is the only currency, and every coin pack and the magnet price refer to it by
            // COIN_CURRENCY_ITEM_ID.
            return new VirtualCurrency[] { COIN };
        }

        public VirtualGood[] GetGoods()
        {
            return new VirtualGood[] { COINS_DOUBLE_REWARD, COINS_QUAD_REWARD, SET_MYIMAGES, NO_ADS, MAGNET_POWER_UP, PIGGY_BANK };
        }

        public VirtualCurrencyPack[] GetCurrencyPacks()
        {
            return new VirtualCurrencyPack[] { COINS_PACK1, COINS_PACK2, COINS_PACK3, COINS_PACK4, COINS_PACK5, COINS_PACK6 };
        }

        /// <summary>
        /// Maps each pack id to its pack object; IsItemCurrencyPack and
        /// StoreEventHandler._purchaseItem use it for membership tests.
        /// </summary>
        public static Dictionary<string, VirtualCurrencyPack> GetCurrencyPacksDict()
        {
            // The map is built once; later calls return the same instance.
            if (currencyPacksDict == null)
            {
                Dictionary<string, VirtualCurrencyPack> dict = new Dictionary<string, VirtualCurrencyPack>();
                // Dictionary.Add throws on a repeated key, so the six pack ids must stay distinct.
                dict.Add(COIN_PACK1_NAME, COINS_PACK1);
                dict.Add(COIN_PACK2_NAME, COINS_PACK2);
                dict.Add(COIN_PACK3_NAME, COINS_PACK3);
                dict.Add(COIN_PACK4_NAME, COINS_PACK4);
                dict.Add(COIN_PACK5_NAME, COINS_PACK5);
                dict.Add(COIN_PACK6_NAME, COINS_PACK6);
                currencyPacksDict = dict;
            }   
            return currencyPacksDict;
        }

        public VirtualCategory[] GetCategories()
        {
            return new VirtualCategory[] { PACKAGES_CATEGORY };
        }

        public static bool IsItemCurrencyPack(string ItemID)
        {
            // Matching is exact and case-sensitive, so only the six pack ids return true.
            return GetCurrencyPacksDict().ContainsKey(ItemID);
        }


        /// <summary>
        /// Thin wrapper that hands the id straight to StoreInventory.
        /// </summary>
        public static int GetItemBalance(string itemId)
        {
            return StoreInventory.GetItemBalance(itemId);
        }


        /// <summary>
        /// Treats any nonzero balance as owned: Convert.ToBoolean on an int gives false only for 0,
        /// so a balance of 1, or even -1, counts as purchased. Any exception from the inventory is
        /// logged and reported as not purchased.
        /// </summary>
        public static bool isItemPurchased(string itemId)
        {
            try
            {
                return Convert.ToBoolean(StoreInventory.GetItemBalance(itemId));
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                return false;
            }

        }

        public static bool IsMyImagesPurchased()
        {
            return isItemPurchased(MY_IMAGES_ID);
        }

        public static bool IsNoAdsPurchased()
        {
            return isItemPurchased(NO_ADS_ID);
        }

        /// <summary>
        /// Answers whether the user owns any non-consumable item, combining a stored settings flag
        /// with a live inventory scan.
        /// </summary>
        public static bool isAnyProductPurchased()
        {
            // Stays false if anything in the try block throws, because the assignment below never
            // completes.
            bool anyProductPurchased = false;
            try
            {
                // The settings flag, set by StoreEventHandler.onItemPurchased, short-circuits the
                // scan. Otherwise it searches every registered item, skipping single-use goods,
                // currencies and currency packs, for one with a nonzero balance. Find returns null
                // when none matches.
                anyProductPurchased = SettingsManager.GetBoolean("any_product_purchased") || StoreInfo.VirtualItems.Values.ToList().Find(product => (product is SingleUseVG == false && product is VirtualCurrency == false && product is VirtualCurrencyPack == false && isItemPurchased(product.ItemId))) != null;
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
            return anyProductPurchased;
        }

        /// <summary>
        /// Decides whether a buy button should be offered for an id.
        /// </summary>
        public static bool isItemCanPurchase(string itemId)
        {
            VirtualItem item = StoreInfo.GetItemByItemId(itemId);
            // Ids unknown to StoreInfo cannot be bought.
            if (item == null) return false;
            // Currencies and single-use goods can be bought again and again, so the magnet and the
            // piggy bank always return true here.
            if (item is VirtualCurrency || item is SingleUseVG) return true;
            // Any other kind, such as the LifetimeVG goods, can be bought only while its balance
            // is zero; NO_ADS with balance 1 gives false.
            return !isItemPurchased(itemId);
        }

        /// <summary>
        /// Only non-consumable items count as restorable: currencies, single-use goods and
        /// single-use packs are excluded. Unknown ids and lookup failures give false.
        /// </summary>
        public static bool isItemCanRestore(string itemID)
        {
            try
            {
                VirtualItem item = StoreInfo.GetItemByItemId(itemID);
                if (item == null) return false;
                return !(item is VirtualCurrency || item is SingleUseVG || item is SingleUsePackVG);
            }
            catch(Exception exception)
            {
                // The exception is logged and the item is treated as not restorable.
                Debug.Log("Restore Not Available " + exception);
                return false;
            }            
        }

        /// <summary>
        /// Static field initializers run in text order, so COIN, the packs and the goods are built
        /// before PACKAGES_CATEGORY at the end of the class, which reads their ItemId. Moving the
        /// category above them would throw a null reference during type initialization.
        /// </summary>
        public static VirtualCurrency COIN = new VirtualCurrency(
           "Coin",                           // name
           "Coin currency",                  // description
           COIN_CURRENCY_ITEM_ID             // item id
           );

        /** Virtual Currency Packs **/

        public static VirtualCurrencyPack COINS_PACK1 = new VirtualCurrencyPack(
            COIN_COUNT_PACK1 + COINS_SUFFICS,                    // name
            COIN_COUNT_PACK1 + COINS_SUFFICS,                    // description
            COIN_PACK1_NAME,                                     // item id
            COIN_COUNT_PACK1,                                    // number of currencies in the pack
            COIN_CURRENCY_ITEM_ID,                               // the currency associated with thi
            new PurchaseWithMarket(COIN_PACK1_NAME, COIN_PRICE_PACK1)
            );

        /// <summary>
        /// Each pack follows the same pattern: its count of COIN units, its id as both item and
        /// market product id, and its market price.
        /// </summary>
        public static VirtualCurrencyPack COINS_PACK2 = new VirtualCurrencyPack(
            COIN_COUNT_PACK2 + COINS_SUFFICS,                    // name
            COIN_COUNT_PACK2 + COINS_SUFFICS,                    // description
            COIN_PACK2_NAME,                                     // item id
            COIN_COUNT_PACK2,                                    // number of currencies in the pack
            COIN_CURRENCY_ITEM_ID,                               // the currency associated with thi
            new PurchaseWithMarket(COIN_PACK2_NAME, COIN_PRICE_PACK2)
            );

        /// <summary>
        /// The third pack credits 5000 coins at its listed price, built the same way as the other
        /// packs.
        /// </summary>
        public static VirtualCurrencyPack COINS_PACK3 = new VirtualCurrencyPack(
            COIN_COUNT_PACK3 + COINS_SUFFICS,                    // name
            COIN_COUNT_PACK3 + COINS_SUFFICS,                    // description
            COIN_PACK3_NAME,                                     // item id
            COIN_COUNT_PACK3,                                    // number of currencies in the pack
            COIN_CURRENCY_ITEM_ID,                               // the currency associated with thi
            new PurchaseWithMarket(COIN_PACK3_NAME, COIN_PRICE_PACK3)
            );

        /// <summary>
        /// The fourth pack credits 10000 coins; its name and description are both "10000 coins".
        /// </summary>
        public static VirtualCurrencyPack COINS_PACK4 = new VirtualCurrencyPack(
            COIN_COUNT_PACK4 + COINS_SUFFICS,                    // name
            COIN_COUNT_PACK4 + COINS_SUFFICS,                    // description
            COIN_PACK4_NAME,                                     // item id
            COIN_COUNT_PACK4,                                    // number of currencies in the pack
            COIN_CURRENCY_ITEM_ID,                               // the currency associated with thi
            new PurchaseWithMarket(COIN_PACK4_NAME, COIN_PRICE_PACK4)
            );

        /// <summary>
        /// The fifth pack credits 25000 coins.
        /// </summary>
        public static VirtualCurrencyPack COINS_PACK5 = new VirtualCurrencyPack(
            COIN_COUNT_PACK5 + COINS_SUFFICS,                    // name
            COIN_COUNT_PACK5 + COINS_SUFFICS,                    // description
            COIN_PACK5_NAME,                                     // item id
            COIN_COUNT_PACK5,                                    // number of currencies in the pack
            COIN_CURRENCY_ITEM_ID,                               // the currency associated with thi
            new PurchaseWithMarket(COIN_PACK5_NAME, COIN_PRICE_PACK5)
            );

        /// <summary>
        /// The sixth and largest pack credits 40000 coins. The goods that follow are LifetimeVG,
        /// which stay owned after purchase, or SingleUseVG, whose balance counts uses.
        /// </summary>
        public static VirtualCurrencyPack COINS_PACK6 = new VirtualCurrencyPack(
            COIN_COUNT_PACK6 + COINS_SUFFICS,                    // name
            COIN_COUNT_PACK6 + COINS_SUFFICS,                    // description
            COIN_PACK6_NAME,                                     // item id
            COIN_COUNT_PACK6,                                    // number of currencies in the pack
            COIN_CURRENCY_ITEM_ID,                               // the currency associated with thi
            new PurchaseWithMarket(COIN_PACK6_NAME, COIN_PRICE_PACK6)
            );

        /** Coin Double Reward **/

        public static VirtualGood COINS_DOUBLE_REWARD = new LifetimeVG(
            "Double Reward",                                    // name
            "Coins Double Reward",                              // description
            COINS_DOUBLE_REWARD_ITEM_ID,                        // product id
            new PurchaseWithMarket(COINS_DOUBLE_REWARD_ITEM_ID, COINS_DOUBLE_REWARD_COST)   
            );

        /** Coin Quad Reward **/

        public static VirtualGood COINS_QUAD_REWARD = new LifetimeVG(
            "Quad Reward",                                      // name
            "Coins Quad Reward",                                // description
            COINS_QUAD_REWARD_ITEM_ID,                          // product id
            new PurchaseWithMarket(COINS_QUAD_REWARD_ITEM_ID, COINS_QUAD_REWARD_COST)
            );

        /** Pictures sets **/

        public static VirtualGood SET_MYIMAGES = new LifetimeVG(
            "MyImages",                                             // name
            "MyImages Picture Set",                               // description
            MY_IMAGES_ID,                                  // product id
            new PurchaseWithMarket(MY_IMAGES_ID, 4.99)
            );

        /** PowerUps **/
        public static VirtualGood MAGNET_POWER_UP = new SingleUseVG(
            "Magnet",                                               // name
            "Special Power Up",                                     // description
            MAGNET_POWER_UP_ID,                                     // product
            new PurchaseWithVirtualItem(COIN_CURRENCY_ITEM_ID, MAGNET_POWER_UP_COST)
            );


        /** Disable Ads **/
        public static VirtualGood NO_ADS = new LifetimeVG(
            "No Ads",                                                     // name
            "No More Ads!",                                               // description
            NO_ADS_ID,                                 // product id
            new PurchaseWithMarket(NO_ADS_ID, 6.99)
            );

        /** PowerUps **/
        public static VirtualGood PIGGY_BANK = new SingleUseVG(
            "Piggy Bank",                                           // name
            "Raid Piggy Bank",                                      // description
            PIG_POWER_UP_ID,                                        // product id
            new PurchaseWithMarket(PIG_POWER_UP_ID, PIG_POWER_UP_COST)
            );

        /** Packages Category **/

        public static VirtualCategory PACKAGES_CATEGORY = new VirtualCategory("Picture Sets", 
            new List<string> { 
                COINS_DOUBLE_REWARD.ItemId,
                COINS_QUAD_REWARD.ItemId,
                SET_MYIMAGES.ItemId,
                NO_ADS.ItemId,
                MAGNET_POWER_UP.ItemId
            }
            );

    }
}
