using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Soomla.Store;

namespace DLC
{
	/// <summary>
	/// The game's content as shipped in content.json: ad string sets, picture sets and store bundles,
	/// and the picture set being played.
	/// </summary>
	public class Content
	{
		private static Content instance;
		public Dictionary<string, StringSets> StringSetsStorage = new Dictionary<string, StringSets>();
		public List<PictureSet> PictureSets = new List<PictureSet>();
		[JsonProperty("Bundles")]
		private Dictionary<string, StoreBundle> bundles = new Dictionary<string, StoreBundle>();
		private PictureSet activePictureSet;

		public static Content Instance {
			get {
				if (instance == null) {
					instance = JsonConvert.DeserializeObject<Content>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DLC", "content.json")));
				}
				return instance;
			}
		}

		public static Dictionary<string, StoreBundle> Bundles {
			get { return Instance.bundles; }
		}

		public static PictureSet GetActivePictureSet()
		{
			return Instance.activePictureSet;
		}

		/// <summary>
		/// Makes the set with this alias the one being played; an unknown alias leaves none.
		/// </summary>
		public static void SetActivePictureSet(string alias)
		{
			Instance.activePictureSet = Instance.PictureSets.Find(pictureSet => pictureSet.Alias == alias);
		}

		public static StoreBundle GetBundleByTradingItemID(string itemID)
		{
			return Bundles.Values.FirstOrDefault(bundle => bundle.TradingItem.ItemID == itemID);
		}

		public static PictureSet GetPictureSetByProductID(string productID)
		{
			return Instance.PictureSets.Find(pictureSet => pictureSet.ProductID == productID);
		}
	}

	public class StringSets
	{
		public Dictionary<string, string> Items = new Dictionary<string, string>();
	}

	public enum PictureSetStatus
	{
		Locked,
		Purchased
	}

	public class PictureSet
	{
		public string Alias, Name, ProductID;
		public bool IsMyImages, IsImageOfTheDay, FilesFound;
		public PictureSetStatus Status;

		/// <summary>
		/// A set is purchased while the store holds its product.
		/// </summary>
		public void UpdateStatus()
		{
			Status = StoreInventory.GetItemBalance(ProductID) > 0 ? PictureSetStatus.Purchased : PictureSetStatus.Locked;
		}
	}

	public class TradingItem
	{
		public string ItemID, ProductID;
	}

	/// <summary>
	/// A store item that brings other items with it.
	/// </summary>
	public class StoreBundle
	{
		public string BundleID;
		public TradingItem TradingItem;
		public List<TradingItem> TradingItems = new List<TradingItem>();
		public List<string> ItemsID;
		public bool SuppressAutoload;
	}
}
