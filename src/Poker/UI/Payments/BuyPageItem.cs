namespace Wellezo.Poker.UI.Payments
{
	using System;
	using UnityEngine;
	using Wellezo.Casino;
	using Wellezo.Casino.Payments;
	using Wellezo.Casino.Unity;
	using Wellezo.Casino.Unity.Assets;
	using Wellezo.Casino.Utility;

	/// <summary>
	/// Chip product display prefab to be hooked up to a CellData in a table. Adds additional logic to connect it to the game 
	/// store.
	/// </summary>
	public class BuyPageItem : Behavior 
	{
		/// <summary>
		/// Label for the chip product name.
		/// </summary>
		public UILabel itemNameLabel;

		/// <summary>
		/// Label for the chip product price.
		/// </summary>
		public UILabel itemPriceLabel;

		/// <summary>
		/// Object that contains the banner info for the chip product.
		/// </summary>
		public GameObject itemBannerObject;

		/// <summary>
		/// Label for the chip product banner, if it exists
		/// </summary>
		public UILabel itemBannerLabel;

		/// <summary>
		/// Object for the chip product glow
		/// </summary>
		public GameObject itemGlowObject;

		/// <summary>
		/// Label for the chip product glow info, if it exists.
		/// </summary>
		public UILabel itemGlowLabel;

		/// <summary>
		/// Image for the chip product.
		/// </summary>
		public UITexture icon;

		/// <summary>
		/// Credit count / chip product for this chip product cell.
		/// </summary>
		protected PurchaseableItem purchaseableItem;
		
		/// <summary>
		/// Handle to cleanup when destroyed
		/// </summary>
		public void OnDestroy()
		{
			// The asset manager can be gone first during teardown. If it still exists, pending
			// requests must not call back into this destroyed cell.
			if (BehaviorSingleton<AssetManager>.IsInstanceValid() == true)
			{
				// make sure we unregistered our handlers
				BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(this.gameObject);
			}
		}

		/// <summary>
		/// Sets the chip product for the cell.
		/// </summary>
		/// <param name="inChipProduct">In chip product.</param>
		public void SetChipProduct(PurchaseableItem inChipProduct) 
		{
			purchaseableItem = inChipProduct;


			// Resetting first clears any banner and glow left from an earlier product when the
			// cell is reused.
			this.ResetBuyPageItem();
			
			// A null product leaves the cell blank and requests no icon.
			if (purchaseableItem == null)
			{
				return;
			}
			
			string assetPath = purchaseableItem.GetImageFullUrl();
			
			// Requests are keyed by this game object, which is what OnDestroy removes.
			AssetManager.instance.LoadExternalAsset<Texture2D>(gameObject, assetPath, this.OnIconImageLoaded, "LRU");
			
			if (itemNameLabel != null)
			{
				// The name label shows the formatted quantity, not a product name.
				itemNameLabel.text = StringFormatUtility.FormatLong(purchaseableItem.quantity);
			}
			
			if (itemPriceLabel != null)
			{
				itemPriceLabel.text = purchaseableItem.localizedPrice;
			}

			// Banner and glow appear only for non-empty strings. Otherwise they stay hidden from
			// the reset.
			if (!string.IsNullOrEmpty(purchaseableItem.banner))
			{
				if (itemBannerLabel != null)
				{
					itemBannerLabel.text = purchaseableItem.banner;
				}

				if (itemBannerObject != null)
				{
					itemBannerObject.SetActive(true);
				}
			}
			
			if (!string.IsNullOrEmpty(purchaseableItem.glow))
			{
				if (itemGlowLabel != null)
				{
					itemGlowLabel.text = purchaseableItem.glow;
				}
				
				if (itemGlowObject != null)
				{
					itemGlowObject.SetActive(true);
				}
			}
		}

		/// <summary>
		/// Called when the icon has loaded from BehaviorSingleton<AssetManager>
		/// </summary>
		/// <param name="s_assetPath"> The url to the image that was downloaded</param>
		/// <param name="asset"> The asset loaded as an object, it gets cast back to a texture for use</param>
		private void OnIconImageLoaded(string s_assetPath, UnityEngine.Object asset)
		{
			Texture2D texture = asset as Texture2D;
	
			// A null or non-texture asset leaves the icon as it was.
			if (texture != null && this.icon != null)
			{
				icon.mainTexture = texture;
			}
		}

		/// <summary>
		/// Resets the text of the chip product info.
		/// </summary>
		private void ResetBuyPageItem() 
		{
			if (itemNameLabel != null) 
			{
				itemNameLabel.text = String.Empty;
			}
			
			if (itemPriceLabel != null) 
			{
				itemPriceLabel.text = String.Empty;
			}
			
			if (itemBannerLabel != null) 
			{
				itemBannerLabel.text = String.Empty;
			}

			if (itemBannerObject != null) 
			{
				itemBannerObject.SetActive(false);
			}
			
			if (itemGlowLabel != null) 
			{
				itemGlowLabel.text = String.Empty;
			}

			if (itemGlowObject != null) 
			{
				itemGlowObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// Called when the play button is pressed. Currently we do not support the buy button and are using an item button (kind of a hitbox) 
		/// to cover the entire cell.
		/// </summary>
		public virtual void OnPlayPressed()
		{
			// A press is ignored while any purchase is in progress, so a second tap cannot start
			// another one.
			if ((purchaseableItem != null) && !PurchaseManager.instance.IsPurchaseInProgress())
			{
				// The progress popup is shown before the async purchase starts.
				PokerRouter.instance.ShowPurchaseInProgressPopup();
				PurchaseManager.instance.PurchaseAsync(purchaseableItem);
			}
		}
	}
}
