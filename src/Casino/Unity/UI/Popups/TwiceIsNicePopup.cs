/*
 * Shows an upsell offering bonus chips on top of a chip purchase. Initialize stores the item and
 * amounts, hooks up the buttons, and either fills the body text right away or, when the item
 * carries an old localized price, requests the product catalog and fills the text once a matching
 * chip product arrives. Confirming starts the purchase through TwiceIsNiceFeature. Cancel, a
 * failure or a missing catalog closes the offer and opens the PurchaseConfirmation popup with the
 * stored amount, quantity and loyalty points. Every view and click is logged as a ZTrack counter,
 * and OnDestroy removes the handlers that Initialize added.
 */
using System;
using Wellezo.Core.Util;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Poker;
using Wellezo.Poker.UI.Popups;
using Wellezo.Poker.UI.Payments;

namespace Wellezo.Casino.Unity.UI.Popups
{
	public class TwiceIsNicePopup : TwoButtonPopup 
	{
		public const string TwiceIsNicePopupName = "TwiceIsNicePopup";
		private const string PurchaseConfirmationPopupName = "PurchaseConfirmation";
		private const string TwiceIsNiceBodyKey = "twiceisnice.body";
		private const string ChipProductsKey = "chip_products";

		private long amount;
		private long loyaltyPoints;
		private long quantity;
		private double percentage;
		private PurchaseableItem purchaseableItem;

		/// <summary>
		/// Needs a non-null item. On null it logs and returns before any handler is attached, which
		/// leaves the popup with no body text and no purchase wiring.
		/// </summary>
		public void Initialize(PurchaseableItem purchaseableItem, long amount, long quantity, double percentage)
		{
			if(purchaseableItem==null)
			{
				Singleton<Log>.instance.Error("TwiceIsNicePopup.Initialize called with invalid purchaseableItem parameter");
				return;
			}

			this.purchaseableItem = purchaseableItem;
			this.amount = amount;
			this.quantity = quantity;
			this.percentage = percentage;

			leftButtonClicked += this.OnCancelDialogClick;
			rightButtonClicked += this.OnConfirmPurchaseClick;
			cancelClicked += this.OnCancelDialogClick;

			// A non-empty localizedOldPrice marks the sale path. There the body waits for the
			// fresh catalog instead of being filled from the item that was passed in.
			bool isHCGPromotion = !string.IsNullOrEmpty(this.purchaseableItem.localizedOldPrice);

			if(!isHCGPromotion)
			   FillBodyLabel();

			Singleton<PurchaseManager>.instance.purchaseCompleted += this.OnPurchaseCompleted;

			if(isHCGPromotion){
				// The handler is attached before the request starts, and OnDestroy detaches it.
				Singleton<PurchaseManager>.instance.getProductsCompleted+=OnGetSaleItems;
				Singleton<PurchaseManager>.instance.GetProductsAsync();
			}
		}

		public override void Start()
		{
			base.Start();

			string value = "buy_page";
			// A bustOutFlowMaxBuyIn above zero marks the bust-out flow, which changes the tracked
			// family from buy_page to bust_out.
			if(BuyPagePopup.bustOutFlowMaxBuyIn > 0)
			{
				value = "bust_out";
			}
			ProcessZtrack(null, value, "view", null);
		}

		public override void OnDestroy() 
		{
			leftButtonClicked -= this.OnCancelDialogClick;
			rightButtonClicked -= this.OnConfirmPurchaseClick;
			cancelClicked -= this.OnCancelDialogClick;
			Singleton<PurchaseManager>.instance.purchaseCompleted -= this.OnPurchaseCompleted;
			Singleton<PurchaseManager>.instance.getProductsCompleted-=OnGetSaleItems;

			base.OnDestroy();
		}

		private void OnGetSaleItems(CheckableDictionary productCatalog)
		{
			// Without a usable catalog the offer is dropped and the plain confirmation popup is
			// shown instead.
			if(productCatalog==null)
			{
				Dismiss ();
				PopupConfirmationDialog();
				return;
			}

			var chipProducts = productCatalog.GetArray(ChipProductsKey);
			if(chipProducts==null||chipProducts.Count==0)
			{
				Dismiss ();
				PopupConfirmationDialog();
				return;
			}

			// Picks the first catalog entry whose quantity equals amount. With no match, the item
			// passed to Initialize is kept and its price is shown.
			foreach(var product in chipProducts)
			{
				var purchasedItem = product as PurchaseableItem;
				if(purchasedItem!=null&&purchasedItem.quantity==amount)
				{
					this.purchaseableItem = purchasedItem;
					break;
				}
			}

			FillBodyLabel();
		}

		private void FillBodyLabel()
		{
			// Example: an amount of 1,000,000 at a percentage of 100 gives a bonus of 1,000,000
			// and a total of 2,000,000, both shown in short currency form.
			long chipsBonus = (long)Math.Round(this.amount * (this.percentage / 100d));
			string bonusChips = StringFormatUtility.FormatLongForShortCurrency(chipsBonus, true, 1, 0, 0);
			long totalChips = this.amount + chipsBonus;
			string totalChipsText = StringFormatUtility.FormatLongForShortCurrency(totalChips, true, 1, 0, 0);
			// The localized text receives the price, the bonus and the total, in that order.
			this.bodyLabel.text = ExtensionMethods.ZLocalize(TwiceIsNiceBodyKey, new Object[]{ this.purchaseableItem.localizedPrice, bonusChips, totalChipsText });
		}

		public void OnConfirmPurchaseClick() 
		{
			ProcessZtrack("buy_now", purchaseableItem.pid, "click", null);
			
			if(purchaseableItem != null)
			{
				Singleton<PokerRouter>.instance.ShowPurchaseInProgressPopup();
	
				// If the feature is missing or the purchase call returns false, the offer closes
				// and falls back to the confirmation popup. A true return leaves the popup open
				// until OnPurchaseCompleted.
				TwiceIsNiceFeature twiceIsNiceFeature = CasinoApp.instance.features.GetCached<TwiceIsNiceFeature>("TwiceIsNice");
				if(twiceIsNiceFeature == null)
				{
					Singleton<Log>.instance.Error("Could not instantiate feature={0} in TwiceIsNicePopup.ConfirmPurchase", "TwiceIsNice");
					Dismiss();
					PopupConfirmationDialog();
				}
				else if(twiceIsNiceFeature.PurchaseTwiceIsNiceAsync(purchaseableItem) == false)
				{
					Dismiss();
					PopupConfirmationDialog();
				}
			}
		}

		public void OnPurchaseCompleted(long chipAmount, long goldAmount, long loyaltyPoints, long quantity, PurchaseableItem.ProductType productType, string purchaseItemId, PurchaseableItem item)
		{
			// Stores the loyalty points so a later PopupConfirmationDialog can pass them on. The
			// tracked value is the requested amount, not chipAmount.
			this.loyaltyPoints = loyaltyPoints;
			ProcessZtrack("confirmation", purchaseItemId, "view", amount.ToString());
			Dismiss();
		}

		public void OnCancelDialogClick()
		{
			ProcessZtrack("no_thanks", purchaseableItem.pid, "click", null);
			Dismiss();
			
			// Cancel still leads to the confirmation popup for the stored amount and quantity.
			PopupConfirmationDialog();
		}

		private void PopupConfirmationDialog()
		{
			if(purchaseableItem != null)
			{
				// The callback receives the created popup object and fills its
				// PurchaseConfirmation child, if there is one. loyaltyPoints stays zero unless a
				// purchase has completed.
				Singleton<PopupFactory>.instance.CreatePopup(PurchaseConfirmationPopupName, (UnityEngine.GameObject popup) =>
				{
					PurchaseConfirmation purchaseConfirmation = popup.GetComponentInChildren<PurchaseConfirmation>();
					if(purchaseConfirmation != null)
					{
						purchaseConfirmation.PopulateConfirmationPopup(this.amount, this.quantity, this.loyaltyPoints, purchaseableItem.productType);
					}
				}, true);
			}
		}

		private void ProcessZtrack(string zClass, string zFamily, string zGenus, string zValue)
		{
			// Every event goes to the purchases counter with fixed chips and twice_upsell fields;
			// the arguments fill class, family, genus and value.
			Singleton<ZTrackPhpWrapper>.instance.AppendCounter("purchases", zValue, "chips", "twice_upsell", zClass, zFamily, zGenus, null, null);
		}
	}
}
