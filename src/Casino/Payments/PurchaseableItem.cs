/*
 * Builds a store product from a server dictionary or a JSON string and can write it back out as
 * JSON. FromProductDictionary decides the product type from which key is present, checking the
 * bundle list first, then chips, then gold, and fills the display fields from the same dictionary.
 * Prices are never stored on the item: each price property asks PurchaseManager again by pid or
 * oldPid on every read. Only instances built by FromProductDictionary are marked initialized, and
 * ToJSONDictionary refuses to serialize any other instance.
 */
using Wellezo.Casino.Utility;
using System;
using System.IO;
using System.Collections.Generic;
using Wellezo.Casino.Localization;

namespace Wellezo.Casino.Payments
{
	public class PurchaseableItem : IPurchaseable
	{
		public enum ProductType
		{
			PurchaseableItem,
			GoldProduct,
			BundleProduct
		}

		/// <summary>
		/// If none of the bundle, chips or gold keys is present, this keeps the enum default
		/// PurchaseableItem, with quantity 0 and displayName null.
		/// </summary>
		public ProductType productType { get; private set; }

		public string pid { get; private set; }
		public string oldPid { get; private set; }

		public string name { get; private set; }
		public string displayName { get; private set; }

		public long quantity { get; private set; }
		public long oldQuantity { get; private set; }

		public string oldName { get; private set; }
		public string image { get; private set; }
		public string imageFilenameOnly { get; private set; }
		public string background { get; private set; }
		public string glow { get; private set; }
		public string banner { get; private set; }
		public bool hasRibbon { get; private set; }
		public string ribbonText { get; private set; }
		public string loyaltyPoints { get; private set; }
		public string loyaltyText { get; private set; }
		public bool hasSpinToWinWheel { get; private set; }
		public bool hasSpinToWinHighlight { get; private set; }
		public bool isSpinToWinEligible { get; private set; }

		/// <summary>
		/// Set only at the end of FromProductDictionary; an instance made with the public
		/// constructor stays false, so ToJSONDictionary returns null for it.
		/// </summary>
		public bool initialized { get; private set; }

		/// <summary>
		/// Looked up by pid on every access, so the value follows whatever prices PurchaseManager
		/// holds at that moment.
		/// </summary>
		public string localizedPrice
		{
			get { return PurchaseManager.instance.GetPriceInStoreLocale(this.pid); }
		}

		public string localizedOldPrice
		{
			get { return PurchaseManager.instance.GetPriceInStoreLocale(this.oldPid); }
		}

		public Price localizedPriceDetails
		{
			get { return PurchaseManager.instance.GetPriceDetailInStoreLocale(this.pid); }
		}

		public Price localizedOldPriceDetails
		{
			get { return PurchaseManager.instance.GetPriceDetailInStoreLocale(this.oldPid); }
		}

		private const string PidKey = "pid";
		private const string NameKey = "name";
		private const string ChipsKey = "chips";
		private const string OldChipsKey = "oldChips";
		private const string GoldKey = "gold";
		private const string OldGoldKey = "oldGold";
		private const string OldNameKey = "oldname";
		private const string OldPidKey= "oldPid";
		private const string ImageKey = "img";
		private const string BackgroundKey = "background";
		private const string GlowKey = "burst";
		private const string BannerKey = "banner";
		private const string HasRibbonKey = "has_ribbon";
		private const string RibbonTextKey = "ribbon_text";
		private const string LoyaltyPointsKey = "loyalty_points";
		private const string LoyaltyTextKey = "loyalty_points_label";
		private const string SpinToWinWheelKey = "STW_wheel";
		private const string SpinToWinHighlightKey = "STW_highlight";


		public const string BundleItemsKey = "bundleItems";
		/// <summary>
		/// Holds BundleItem instances. It is created only on the bundle path, so it stays null for
		/// chip and gold products.
		/// </summary>
		public List<object> bundleItems;// List<BundleItem>

		public PurchaseableItem()
		{
		}
			
		public static PurchaseableItem FromProductDictionary(CheckableDictionary dictionary)
		{
			if (dictionary == null)
			{
				Log.instance.Error("PurchaseableItem.FromProductDictionary: invalid dictionary!");
				return null;
			}

			PurchaseableItem item = new PurchaseableItem();

			item.pid = dictionary.GetString(PidKey, string.Empty);
			item.oldPid = dictionary.GetString(OldPidKey, string.Empty);
			item.name = dictionary.GetString(NameKey, string.Empty);

			// check if this is a bundle type product, then we follow a different path
			if (dictionary.Contains(BundleItemsKey))
			{
				item.productType = ProductType.BundleProduct;//set product type to bundle type
				item.bundleItems = new List<object>();

				CheckableList bundleDataArrayProtected = dictionary.GetArrayCheckable<CheckableList>(BundleItemsKey);
				if (bundleDataArrayProtected != null)
				{
					for (int i = 0, iMax = bundleDataArrayProtected.Count; i < iMax; i++)
					{
						CheckableDictionary bundleItemData = bundleDataArrayProtected.GetDictionaryCheckable<CheckableDictionary>(i);
						if (bundleItemData == null)
						{
							Log.instance.Error("PurchaseableItem.FromProductDictionary - Failed to parse bundleItemData from bundleData");
							// An entry that fails to parse is logged and skipped, so bundleItems
							// can be shorter than the server list. If the list itself cannot be
							// read, bundleItems stays empty.
							continue;
						}

						object curBundleItem = new BundleItem(bundleItemData);
						item.bundleItems.Add(curBundleItem);
					}//for
				}//if bundleDataArrayProtected
			}
			//else do the original chips/gold product parsing
			else if (dictionary.Contains(ChipsKey))
			{
				item.quantity = dictionary.GetLong(ChipsKey, 0);
				item.oldQuantity = dictionary.GetLong(OldChipsKey, 0);
				item.productType = ProductType.PurchaseableItem;
				item.displayName = StringFormatUtility.FormatLongForDollarCurrency(item.quantity, true);
			}
			else if (dictionary.Contains(GoldKey))
			{
				item.quantity = dictionary.GetLong(GoldKey, 0);
				item.oldQuantity = dictionary.GetLong(OldGoldKey, 0);
				item.productType = ProductType.GoldProduct;
				item.displayName = StringFormatUtility.FormatLong(item.quantity);
			}

			item.oldName = dictionary.GetString(OldNameKey, string.Empty);
			item.image = dictionary.GetString(ImageKey, string.Empty);
			item.background = dictionary.GetString(BackgroundKey, string.Empty);
			item.glow = dictionary.GetString(GlowKey, string.Empty);
			item.banner = dictionary.GetString(BannerKey, string.Empty);
			// Convert.ToBoolean accepts only "true" or "false", ignoring case. Any other text,
			// such as "1", throws FormatException out of this method.
			item.hasRibbon = Convert.ToBoolean(dictionary.GetString(HasRibbonKey, "false"));
			// The banner is the fallback text when no ribbon_text key is present, so banner must
			// be assigned before this line.
			item.ribbonText = dictionary.GetString(RibbonTextKey, item.banner);
			item.loyaltyPoints = dictionary.GetString(LoyaltyPointsKey, string.Empty);
			item.loyaltyText = dictionary.GetString(LoyaltyTextKey, string.Empty);
			item.hasSpinToWinWheel = dictionary.GetBool(SpinToWinWheelKey, false);
			item.hasSpinToWinHighlight = dictionary.GetBool(SpinToWinHighlightKey, false);
			item.isSpinToWinEligible = item.hasSpinToWinWheel || item.hasSpinToWinHighlight;
			// Drops any directory part of the path: "chips/pack_1.png" becomes "pack_1.png".
			// GetImageFullUrl uses only this file name.
			item.imageFilenameOnly = Path.GetFileName( item.image );

			item.initialized = true;
			return item;
		}
			
		/// <summary>
		/// Writes only pid, name, the quantity under its type key, oldName, the image fields and
		/// the ribbon fields. A round trip through ToJSONString and FromJSONString therefore
		/// returns oldPid, the old quantity, loyalty and spin-to-win values at their defaults.
		/// </summary>
		public JSONDictionary ToJSONDictionary()
		{
			if (this.initialized == false)
			{
				Log.instance.Error("PurchaseableItem.ToJSONDictionary called when instance has not been initialialized");
				return null;
			}

			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add(PidKey, pid);
			dictionary.Add(NameKey, name);

			if (productType == ProductType.PurchaseableItem)
			{
				dictionary.Add(ChipsKey, quantity);
			}
			else if (productType == ProductType.GoldProduct)
			{
				dictionary.Add(GoldKey, quantity);
			}
			else if (productType == ProductType.BundleProduct)
			{
				dictionary.Add(BundleItemsKey, bundleItems);
			}
			else
			{
				Log.instance.Error("Error in PurchaseableItem::ToJSONDictionary: unsupported product type!");
				return null;
			}

			dictionary.Add(OldNameKey, oldName);
			dictionary.Add(ImageKey, image);
			dictionary.Add(BackgroundKey, background);
			dictionary.Add(GlowKey, glow);
			dictionary.Add(BannerKey, banner);
			// Convert.ToString(bool) writes "True" or "False", which the Convert.ToBoolean call in
			// FromProductDictionary reads back.
			dictionary.Add(HasRibbonKey, Convert.ToString(hasRibbon));
			dictionary.Add(RibbonTextKey, ribbonText);

			JSONDictionary jsonDictionary = new JSONDictionary(dictionary);
			return jsonDictionary;
		}

		public string ToJSONString()
		{
			JSONDictionary dictionary = this.ToJSONDictionary();
			if (dictionary != null)
			{
				return dictionary.ToString();
			}

			return null;
		}

		/// <summary>
		/// JSONDictionary is passed on as the CheckableDictionary input, so the rules of
		/// FromProductDictionary apply. A null or empty string returns null without parsing.
		/// </summary>
		public static PurchaseableItem FromJSONString(string json)
		{
			if (string.IsNullOrEmpty(json))
			{
				Log.instance.Error("Error in PurchaseableItem::FromJSONString: input json data is null/empty!");
				return null;
			}

			JSONDictionary dictionary = new JSONDictionary(json);
			return PurchaseableItem.FromProductDictionary(dictionary);
		}

		public string GetImageFullUrl()
		{
			string imageUrl = ServerConfig.activeServer.GetFullImagePath( "feature.UnifiedClient.chipImageFolder", this.imageFilenameOnly );
			return imageUrl;
		}


		/// <summary>
		/// Reading localizedPrice here calls into PurchaseManager, so logging an item also performs
		/// a price lookup.
		/// </summary>
		public override string ToString()
		{
			const string Format = "[PurchaseableItem: pid={0}, name={1}, chips={2}, oldName={3}, localizedPrice={4}, image={5}, background={6}, glow={7}, banner={8}, displayName={9}]";
			return string.Format(Format,
				this.pid,
				this.name,
				this.quantity,
				this.oldName,
				this.localizedPrice,
				this.image,
				this.background,
				this.glow,
				this.banner,
				this.displayName);
		}

		/// <summary>
		/// All three flags are cleared together so that isSpinToWinEligible stays equal to wheel OR
		/// highlight.
		/// </summary>
		public void RescindSpinToWinOffer()
		{
			hasSpinToWinWheel = false;
			hasSpinToWinHighlight = false;
			isSpinToWinEligible = false;
		}
	}
}
