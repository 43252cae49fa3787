/*
 * Supplies purchasable product rows to a dynamic scrolling table. On Awake a subclass fills
 * purchaseableComponents in CompleteSetup, and the source then subscribes to the purchase manager
 * and asks it for products. When the server catalog arrives, each component copies its raw sale
 * list. That arrival and every later app store catalog update re-filter the list into the products
 * the table shows. After filtering, missing image atlases are requested from the prefab pool, and
 * the source reports itself initialized when a pass finds no atlas missing or when an atlas load
 * reports back. The table then reads a count and one dictionary per row from the component chosen
 * by GetPurchaseableProductList.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.SpinToWin;
using UnityEngine;

namespace Wellezo.Poker.UI.Payments
{
	/// <summary>
	/// Subclasses must fill purchaseableComponents in CompleteSetup, because Awake hooks image
	/// callbacks only onto the entries present at that moment. GetPurchaseableProductList must
	/// return the component whose products the table displays.
	/// </summary>
	public abstract class PurchaseItemsTableDataSource : DynamicTableDataSource
	{
		// products key consts.
		public const string ItemNameKey 			= "ItemName";
		public const string GlowTextKey				= "GlowText";
		public const string ItemImageKey 			= "ItemImage";
		public const string ItemPriceKey 			= "ItemPrice";
		public const string ChipProductKey			= "ChipProductObject";
		public const string ItemBannerKey 			= "ItemBanner";
		public const string BannerLabelKey 			= "BannerLabel";
		public const string HighlightItemKey 		= "HighlightItem";
		public const string ItemImageAtlasKey 		= "ItemImageAtlas";
		public const string ItemImageSpriteNameKey 	= "ItemImageName";

		/// <summary>
		/// LoyaltyPoints and LoyaltyText are written only when the item has loyalty points, while
		/// LoyaltyEnabled is always written and holds that condition.
		/// </summary>
		public const string LoyaltyPointsKey 		= "LoyaltyPoints";
		public const string LoyaltyTextKey    		= "LoyaltyText";
		public const string LoyaltyEnabledKey       = "LoyaltyEnabled";

		/// <summary>
		/// Both spin-to-win keys are present only for items flagged as spin-to-win eligible.
		/// </summary>
		public const string SpinToWinWheelKey 		= "StwWheel";

		public const string SpinToWinHighlightKey 	= "StwHighlight";

		/// <summary>
		/// One product group: saleItems is the raw list copied from the server catalog under
		/// productKey, products is the filtered subset shown in the table, and imageAtlas is loaded
		/// by imageAtlasName through the prefab pool.
		/// </summary>
		protected class PurchaseableProductComponent
		{
			/// <summary>
			/// The flag tells the owner whether to request missing atlases; the atlas load callback
			/// always passes false.
			/// </summary>
			public delegate void OnImageLoadedHandler(bool requestInitializtion);
			public event OnImageLoadedHandler imageLoadedHandler;

			public string productKey;
			public string imageAtlasName;
			public UIAtlas imageAtlas;
			public List<object> saleItems = new List<object>();
			public List<object> products = new List<object>();

			public enum Component
			{
				None 		= 0,
				SaleItems 	= 1 << 0,
				Products	= 1 << 1,

				All = SaleItems | Products
			};

			public PurchaseableProductComponent(string productKey, string imageAtlasName)
			{
				this.productKey 	= productKey;
				this.imageAtlasName = imageAtlasName;
			}

			/// <summary>
			/// RefreshProducts clears only Products and keeps saleItems, so a later catalog update
			/// can re-filter without a new server fetch.
			/// </summary>
			public void Clear(Component component = Component.All)
			{
				if ((saleItems != null) && ((component & Component.SaleItems) > 0))
				{
					saleItems.Clear();
				}

				if ((products != null) && ((component & Component.Products) > 0))
				{
					products.Clear();
				}
			}

			/// <summary>
			/// An empty productKey leaves saleItems untouched, and a missing or empty catalog array
			/// logs and returns, so the previous saleItems remain.
			/// </summary>
			public void SetupFromDictionary(CheckableDictionary productCatalog)
			{
				if (!string.IsNullOrEmpty(productKey))
				{
					List<object> saleList = productCatalog.GetArray(productKey);
					if ((saleList == null) || (saleList.Count <= 0))
					{
						Singleton<Log>.instance.Error("There are no items in the product catalog productKey = {0}", productKey);
						return;
					}

					saleItems.Clear();
					saleItems.AddRange(saleList);
				}
			}

			/// <summary>
			/// Whether or not an atlas component was found, the handler is raised with false, which
			/// makes the owner mark its data initialized, possibly with a null atlas.
			/// </summary>
			public void OnLoadedImageAtlas(GameObject prefab)
			{
				if (prefab != null)
				{
					UIAtlas loadedAtlas = prefab.GetComponent<UIAtlas>();
					if (loadedAtlas != null)
					{
						imageAtlas = loadedAtlas;
					}
					else
					{
						Singleton<Log>.instance.Error("Could not find atlas component on prefab={0}", prefab.name);
					}
				}
				else
				{
					Singleton<Log>.instance.Error("Buy Page atlas could not be loaded");
				}

				if (imageLoadedHandler != null)
				{
					imageLoadedHandler(false);
				}
			}
		}

		/// <summary>
		/// Set to null in OnDestroy, so callbacks that arrive afterward skip their loops.
		/// </summary>
		protected Dictionary<string, PurchaseableProductComponent> purchaseableComponents = new Dictionary<string, PurchaseableProductComponent>();

		public UIScrollView scrollView;

		/// <summary>
		/// isSaleItemsDataInitialized becomes true once the server catalog is received.
		/// isDataInitialized is reset on each refresh and set again when atlas handling completes.
		/// IsInitialized requires both.
		/// </summary>
		private bool isDataInitialized;
		private bool isSaleItemsDataInitialized;

		public float cellBufferRatio = 2f;
		public Vector2 cellDimensions = Vector2.zero;
		/// <summary>
		/// Row index whose HighlightItem is true; -1 never matches, because negative indices are
		/// rejected before the comparison.
		/// </summary>
		public int itemIndexToHighlight = -1;

		protected abstract void CompleteSetup();
		protected abstract PurchaseableProductComponent GetPurchaseableProductList();

		/// <summary>
		/// Logs and returns an empty dictionary for a null component, a null products list, or an
		/// index outside 0..Count-1; otherwise maps the product at that index to the cell keys.
		/// </summary>
		protected virtual Dictionary<string, object> CreateDictionaryFromPurchaseableItem(PurchaseableProductComponent purchaseableItemComponent, int index)
		{
			Dictionary<string, object> cellData = new Dictionary<string, object>();

			if (purchaseableItemComponent == null)
			{
				Singleton<Log>.instance.Error("Cannot build dictionary at CreateDictionaryFromPurchaseableItem itemComponentIsNull={0}", true);
				return cellData;
			}

			List<object> productList = purchaseableItemComponent.products;
			if (productList == null)
			{
				Singleton<Log>.instance.Error("Cannot build dictionary at CreateDictionaryFromPurchaseableItem index={0} productsIsNull={1}", index, true);
				return cellData;
			}

			if ((purchaseableItemComponent.products.Count <= index) || (index < 0))
			{
				Singleton<Log>.instance.Error("Cannot build dictionary at CreateDictionaryFromPurchaseableItem index={0} productsCount={1}", index, productList.Count);
				return cellData;
			}

			PurchaseableItem item = purchaseableItemComponent.products[index] as PurchaseableItem;
			cellData.Add(ChipProductKey, item);
			cellData.Add(ItemNameKey, item.displayName);
			cellData.Add(GlowTextKey, item.glow);
			cellData.Add(ItemImageKey, item.GetImageFullUrl());
			cellData.Add(ItemPriceKey, item.localizedPrice);
			cellData.Add(ItemImageAtlasKey, purchaseableItemComponent.imageAtlas);
			// Sprite name is the file name without its extension, so "chips_small.png" gives
			// "chips_small".
			cellData.Add(ItemImageSpriteNameKey, Path.GetFileNameWithoutExtension(item.imageFilenameOnly));
			cellData.Add(ItemBannerKey, !string.IsNullOrEmpty(item.ribbonText));
			cellData.Add(BannerLabelKey, item.ribbonText);
			cellData.Add(HighlightItemKey, index == itemIndexToHighlight);

			if (!string.IsNullOrEmpty(item.loyaltyPoints))
			{
				cellData.Add(LoyaltyPointsKey, item.loyaltyPoints);
				cellData.Add(LoyaltyTextKey, item.loyaltyText);
			}
			cellData.Add(LoyaltyEnabledKey, !string.IsNullOrEmpty(item.loyaltyPoints));

			if (item.isSpinToWinEligible)
			{
				cellData.Add(SpinToWinWheelKey, item.hasSpinToWinWheel);
				cellData.Add(SpinToWinHighlightKey, item.hasSpinToWinHighlight);
			}

			return cellData;
		}

		/// <summary>
		/// CompleteSetup must populate the components before image handlers are hooked. The
		/// purchase manager callbacks are attached before GetProductsAsync, so a completion raised
		/// during that call is still received.
		/// </summary>
		public void Awake()
		{
			isDataInitialized = false;
			isSaleItemsDataInitialized = false;
			CompleteSetup();

			if (purchaseableComponents != null)
			{
				foreach (KeyValuePair<string, PurchaseableProductComponent> kvp in purchaseableComponents)
				{
					kvp.Value.imageLoadedHandler += ImageLoaded;
				}
			}

			AddCallBackHandlers();

			Singleton<PurchaseManager>.instance.GetProductsAsync();
		}

		/// <summary>
		/// Unhooks and clears every component, drops this source's pending prefab requests, then
		/// detaches from the purchase manager.
		/// </summary>
		public void OnDestroy()
		{
			if (purchaseableComponents != null)
			{
				foreach (KeyValuePair<string, PurchaseableProductComponent> kvp in purchaseableComponents)
				{
					kvp.Value.imageLoadedHandler -= ImageLoaded;
					kvp.Value.Clear();
				}

				purchaseableComponents = null;
			}

			if (PrefabPoolManager.IsInstanceValid())
			{
				PrefabPoolManager.instance.RemovePrefabRequest(this);
			}

			RemoveCallBackHandlers();
		}

		private void AddCallBackHandlers()
		{
			Singleton<PurchaseManager>.instance.getProductsCompleted += GotSaleItems;
			Singleton<PurchaseManager>.instance.appStoreCatalogUpdated += GotAppStoreCatalogUpdated;
		}

		private void RemoveCallBackHandlers()
		{
			Singleton<PurchaseManager>.instance.getProductsCompleted -= GotSaleItems;
			Singleton<PurchaseManager>.instance.appStoreCatalogUpdated -= GotAppStoreCatalogUpdated;
		}

		/// <summary>
		/// Each component copies its sale array, then the flag that gates RefreshProducts is set.
		/// </summary>
		private void GotSaleItems(CheckableDictionary productCatalog)
		{
			if (purchaseableComponents != null)
			{
				foreach (KeyValuePair<string, PurchaseableProductComponent> kvp in purchaseableComponents)
				{
					kvp.Value.SetupFromDictionary(productCatalog);
				}
			}

			isSaleItemsDataInitialized = true;
			RefreshProducts();
		}

		/// <summary>
		/// A store catalog change can alter which pids are present and their localized prices, so
		/// products are re-filtered from the stored sale items.
		/// </summary>
		private void GotAppStoreCatalogUpdated()
		{
			RefreshProducts();
		}

		private PurchaseableItem GetGreaterQuantity(PurchaseableItem PurchaseableItemOne, PurchaseableItem PurchaseableItemTwo)
		{
			return PurchaseableItemOne.quantity > PurchaseableItemTwo.quantity ? PurchaseableItemOne : PurchaseableItemTwo;
		}

		/// <summary>
		/// Collapses sale items that share a numeric price into one, keeping the larger quantity;
		/// on equal quantity the item stored first stays. For example, two items priced 4.99 with
		/// quantities 500 and 800 leave only the 800 one. Entries that are not PurchaseableItem, or
		/// that have no price details, are dropped.
		/// </summary>
		private List<PurchaseableItem> GetUniqueSaleItems(List<object> saleItems)
		{
			Dictionary<double, PurchaseableItem> uniqueSaleItems = new Dictionary<double, PurchaseableItem>();
			for (int index = 0; index < saleItems.Count; ++index)
			{
				PurchaseableItem saleItem = saleItems[index] as PurchaseableItem;
				if (saleItem != null)
				{
					Price itemPrice = saleItem.localizedPriceDetails;
					if (itemPrice != null)
					{
						uniqueSaleItems[itemPrice.price] = uniqueSaleItems.ContainsKey(itemPrice.price) ? GetGreaterQuantity(saleItem, uniqueSaleItems[itemPrice.price]) : saleItem;
					}
				}
			}

			List<PurchaseableItem> results = new List<PurchaseableItem>();
			results.AddRange(uniqueSaleItems.Values);

			return results;
		}

		/// <summary>
		/// Appends to products each unique sale item that is in the store catalog and has a
		/// localized price. A chip product is also dropped when totalChips + quantity exceeds
		/// chipLimit: with 900 owned, 200 offered and a limit of 1000, the sum 1100 is skipped,
		/// while exactly 1000 would be kept. Other product types skip the chip checks.
		/// </summary>
		private void FilterSaleItems(List<object> saleItems, List<object> products)
		{
			SpinToWinFeature stwFeature = CasinoApp.instance.features.GetCached<SpinToWinFeature>();

			PokerUserData userData = GetPokerUserData();
			if (userData == null)
			{
				Singleton<Log>.instance.Error("PurchaseItemsTableDataSource.FilterSaleItems encountered invalid poker user data, aborting");
				return;
			}
			List<PurchaseableItem> uniqueSaleItems = GetUniqueSaleItems(saleItems);

			for (int index = 0; index < uniqueSaleItems.Count; ++index)
			{
				PurchaseableItem purchaseableItem = uniqueSaleItems[index];
				bool isInCatalog = Singleton<PurchaseManager>.instance.IsProductInCatalog(purchaseableItem.pid);
				if (isInCatalog)
				{
					bool isValidPrice = !string.IsNullOrEmpty(purchaseableItem.localizedPrice);
					if (isValidPrice)
					{
						if (purchaseableItem.productType == PurchaseableItem.ProductType.PurchaseableItem)
						{
							long chipsAfterPurchase = userData.totalChips + (long)purchaseableItem.quantity;
							if (chipsAfterPurchase > userData.chipLimit)
							{
								Singleton<Log>.instance.Warning("Filtering chip product={0} chips={1} due to exceeding chip limit={2} totalChips={3} ", purchaseableItem.pid, purchaseableItem.quantity, userData.chipLimit, userData.totalChips);
								continue;
							}

							// An item that passes the limit check but whose spin-to-win reward
							// could exceed the limit stays in the list with its offer rescinded.
							if (stwFeature != null && stwFeature.OfferExceedsChipLimit(purchaseableItem, userData))
							{
								purchaseableItem.RescindSpinToWinOffer();

								Singleton<Log>.instance.Warning("SpinToWinFeature.CheckForEligiblePackages - An eligible package's possible reward exceeds the chip limit. Rescinding offer. chipLimit={0} pid={1} quantity={2} maxMultiplier={3} zid={4}",
								            userData.chipLimit,
								            purchaseableItem.pid,
								            purchaseableItem.quantity,
								            stwFeature.maxMultiplier,
								            CasinoApp.instance.user.zid);
							}
						}
						products.Add(purchaseableItem);
					}
					else
					{
						Singleton<Log>.instance.Error("purchaseableItem=" + purchaseableItem.pid + " does not have a localizedPrice");
					}
				}
				else
				{
					Singleton<Log>.instance.Error("saleItems pid=" + purchaseableItem.pid + " is not in catalog");
				}
			}
		}

		private static PokerUserData GetPokerUserData()
		{
			User user = CasinoApp.instance.user;
			return user != null ? user.userData as PokerUserData : null;
		}

		/// <summary>
		/// Clears isDataInitialized first, so the table sees the source as not ready while it
		/// re-filters, and stops there if sale items have not yet arrived. Afterwards
		/// ImageLoaded(true) either requests missing atlases or marks the data initialized at once.
		/// </summary>
		private void RefreshProducts()
		{
			isDataInitialized = false;
			if (!isSaleItemsDataInitialized)
			{
				return;
			}

			if (purchaseableComponents != null)
			{
				foreach (KeyValuePair<string, PurchaseableProductComponent> kvp in purchaseableComponents)
				{
					kvp.Value.Clear(PurchaseableProductComponent.Component.Products);
					if (kvp.Value.saleItems.Count > 0)
					{
						FilterSaleItems(kvp.Value.saleItems, kvp.Value.products);
						if (kvp.Value.products.Count == 0)
						{
							Singleton<Log>.instance.Error("There was no match between server sell items and Catalog items for={0} The Catalog may have a problem", kvp.Value.productKey);
						}
					}
				}
			}

			ImageLoaded(true);
		}

		/// <summary>
		/// Before initialization, this logs and re-runs the atlas check, which can issue another
		/// atlas request, and then builds the row anyway.
		/// </summary>
		public override CheckableDictionary GetTableCellDataAtIndex(int index)
		{
			if (!IsInitialized())
			{
				Singleton<Log>.instance.Warning("Trying to get Buy page Table Cell Data on an uninitialized data source!");
				ImageLoaded(true);
			}

			Behavior.AssertTrue((index >= 0), "index={0} was < 0", index, "purchasing", "DynamicTable");
			Behavior.AssertTrue((index < GetCellCount()), "index={0} was >= this.GetCellCount()={1}", index, GetCellCount(), "purchasing", "DybnamicTable");

			PurchaseableProductComponent purchaseableItemComponent = GetPurchaseableProductList();
			Dictionary<string, object>  cellData = CreateDictionaryFromPurchaseableItem(purchaseableItemComponent, index);

			return new CheckableDictionary(cellData);
		}

		/// <summary>
		/// Returns 0 when GetPurchaseableProductList returns null.
		/// </summary>
		public override int GetCellCount()
		{
			if (!IsInitialized())
			{
				Singleton<Log>.instance.Warning("Trying to get Buy Item Table Cell Count on an uninitialized data source!");
				ImageLoaded(true);
			}
			PurchaseableProductComponent purchaseableItemComponent = GetPurchaseableProductList();
			if (purchaseableItemComponent != null)
			{
				return purchaseableItemComponent.products.Count;
			}
			return 0;
		}

		public override Vector2 GetCellDimensions()
		{
			return cellDimensions;
		}

		public override UIScrollView GetScrollView()
		{
			return scrollView;
		}

		public override float GetCellBufferRatio()
		{
			return cellBufferRatio;
		}

		public override bool IsInitialized()
		{
			return (isDataInitialized && isSaleItemsDataInitialized);
		}

		/// <summary>
		/// Half the view height minus the panel's local y, added to minus half a cell height.
		/// Example: a view height of 600, panel y of 100 and cell height of 120 give 300 - 100 =
		/// 200, and -60 + 200 = 140.
		/// </summary>
		public override float GetFirstCellPositionNudge()
		{
			Vector3 panelTransformLocalPosition = scrollView.panel.transform.localPosition;
			Vector2 panelSize = scrollView.panel.GetViewSize();
			float posNudge = (panelSize.y * 0.5f) - panelTransformLocalPosition.y;
			return (GetCellDimensions().y * -0.5f) + posNudge;
		}

		// Image is loaded.  We are ready to initialize our data.
		private void ImageLoaded(bool requestInitialization)
		{
			// With true, each component still lacking an atlas gets a new load request on every
			// call, and initialization waits for the callback. With false, nothing is requested
			// and the data is marked initialized straight away, even if another component's atlas
			// is still null.
			bool alreadyCompleted = true;
			if (purchaseableComponents != null)
			{
				foreach (KeyValuePair<string, PurchaseableProductComponent> kvp in purchaseableComponents)
				{
					if ((kvp.Value.imageAtlas == null) && requestInitialization)
					{
						alreadyCompleted = false;
						PrefabPoolManager.instance.RequestInstance(this, kvp.Value.imageAtlasName, this.transform, kvp.Value.OnLoadedImageAtlas);
					}
				}
			}

			if (alreadyCompleted)
			{
				isDataInitialized = true;
				FireInitializedEvent();
			}
		}
	}
}
