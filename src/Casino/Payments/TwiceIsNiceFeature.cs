/*
 * Tracks a "twice is nice" repeat-purchase offer by listening to PurchaseManager events. It
 * subscribes in the constructor and unsubscribes in Dispose. A purchase-verification response that
 * contains TwiceIsNiceInfo enables the offer and records its percentage and base product; a
 * response without it shuts the offer down. PurchaseTwiceIsNiceAsync marks the next purchase as a
 * twice-is-nice purchase. Completion records the bought amount and clears that mark, and cancel or
 * failure clear both the mark and the amounts. CreateTwiceIsNicePopup then shows the recorded base
 * item, amount and percentage.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino.Payments
{
	public class TwiceIsNiceFeature : InstantFeature
	{
		public const string Name = "TwiceIsNice";

		private const string TwiceIsNiceKey = "TwiceIsNiceInfo";
		private const string PercentageKey = "percentage";
		private const string AmountKey = "amount";
		private const string ProductIdKey = "productId";
		private const string PidKey = "pid";
		private const string ChipsKey = "chips";

		public bool isTwiceIsNice { get; private set; }

		private bool internalCanDoTwiceIsNice;


		/// <summary>
		/// A subclass can veto the offer through CanPurchase without clearing the stored flag, so
		/// the offer reappears once CanPurchase returns true again.
		/// </summary>
		public bool canDoTwiceIsNice 
		{ 
			get 
			{ 
				if (!CanPurchase())
				{
					return false;
				}

				return internalCanDoTwiceIsNice;
			}
			private set 
			{ 
				internalCanDoTwiceIsNice = value; 
			}
		}


		public long purchasedProductAmount { get; private set; }

		public long loyaltyPointsGained { get; private set; }

		public double twiceIsNicePercentage { get; private set; }

		public PurchaseableItem twiceIsNiceBaseItem { get; private set; }

		public TwiceIsNiceFeature() : base()
		{
			PurchaseManager.instance.purchaseCompleted += OnPurchaseCompleted;
			PurchaseManager.instance.verifyPurchase += ProcessVerificationResponse;
			PurchaseManager.instance.purchaseCanceled += OnPurchaseCanceled;
			PurchaseManager.instance.purchaseFailed += OnPurchaseFailed;
			PurchaseManager.instance.purchaseStarted += SetBaseTwiceIsNiceItem;
		}

		protected override void Dispose(bool disposing)
		{
			PurchaseManager.instance.purchaseCompleted -= OnPurchaseCompleted;
			PurchaseManager.instance.verifyPurchase -= ProcessVerificationResponse;
			PurchaseManager.instance.purchaseCanceled -= OnPurchaseCanceled;
			PurchaseManager.instance.purchaseFailed -= OnPurchaseFailed;
			PurchaseManager.instance.purchaseStarted -= SetBaseTwiceIsNiceItem;
			base.Dispose(disposing);
		}

		public bool PurchaseTwiceIsNiceAsync(PurchaseableItem product)
		{
			bool result = false;
			// isTwiceIsNice is set before PurchaseAsync so that SetBaseTwiceIsNiceItem, when
			// purchaseStarted fires for this purchase, keeps the current base item instead of
			// replacing it with the product being bought.
			if(canDoTwiceIsNice && !PurchaseManager.instance.IsPurchaseInProgress())
			{
				isTwiceIsNice = true;
				PurchaseManager.instance.PurchaseAsync(product);
				result = true;
			}

			// The amounts are cleared only when no twice-is-nice purchase is pending, so a refused
			// call made during a pending one leaves that purchase's values alone.
			if (!isTwiceIsNice)
			{
				purchasedProductAmount = 0;
				loyaltyPointsGained = 0;
			}

			return result;
		}

		public void OnPurchaseCompleted(long chipAmount, long goldAmount, long loyaltyPoints, long quantity, PurchaseableItem.ProductType productType, string purchaseItemId, PurchaseableItem item)
		{
			// Amounts are recorded only while the offer is active. A bundle purchase updates
			// loyaltyPointsGained but leaves purchasedProductAmount at its previous value. The
			// pending mark is cleared in every case.
			if (canDoTwiceIsNice)
			{
				if (productType == PurchaseableItem.ProductType.PurchaseableItem)
				{
					purchasedProductAmount = chipAmount;
				}
				else if (productType == PurchaseableItem.ProductType.GoldProduct)
				{
					purchasedProductAmount = goldAmount;
				}
				loyaltyPointsGained = loyaltyPoints;
			}
			isTwiceIsNice = false;
		}

		public void SetBaseTwiceIsNiceItem(PurchaseableItem item)
		{
			if (!isTwiceIsNice)
			{
				twiceIsNiceBaseItem = item;
			}
		}

		public void OnPurchaseCanceled(PurchaseableItem purchaseItem)
		{
			isTwiceIsNice = false;
			purchasedProductAmount = 0;
			loyaltyPointsGained = 0;
		}

		public void OnPurchaseFailed(PurchaseableItem purchaseItem, string message, Dictionary<string,string> failureDetails)
		{
			isTwiceIsNice = false;
			purchasedProductAmount = 0;
			loyaltyPointsGained = 0;
		}

		private void InformCanDoTwiceIsNice(double twiceIsNicePercentage, string productId, long amount)
		{
			// We don't need to inform the user if they are trying to purchase a Twice Is Nice item.  We are already informing them by the overlay.
			if (isTwiceIsNice)
			{
				return;
			}

			canDoTwiceIsNice = true;

			this.twiceIsNicePercentage = twiceIsNicePercentage;
			// The base item is rebuilt only when there is none or its pid differs from the offered
			// product id. Otherwise the item captured at purchase start is kept with all its
			// display fields.
			if (twiceIsNiceBaseItem == null || !string.Equals(twiceIsNiceBaseItem.pid, productId))
			{
				RecreatePurchaseableProduct(productId, amount);
			}
		}

		/// <summary>
		/// Leaves twiceIsNiceBaseItem in place; only the flag and the percentage are reset.
		/// </summary>
		private void ShutDownTwiceIsNice()
		{
			canDoTwiceIsNice = false;
			twiceIsNicePercentage = 0;
		}

		private void RecreatePurchaseableProduct(string productId, long chips)
		{
			if (string.IsNullOrEmpty(productId))
			{
				Log.instance.Error("Cannot create PurchaseableItem, product id is not valid");
				return;
			}

			double percentage = this.twiceIsNicePercentage / 100;
			// This reverses the bonus to recover the base chip count. For example, with percentage
			// 50 and amount 1500, the result is 1500 / 1.5 = 1000. Math.Round rounds halves to
			// even, so 12.5 becomes 12.
			long originalChips = (long)Math.Round(chips / (1 + percentage));

			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add(PidKey, productId);
			data.Add(ChipsKey, originalChips);
			CheckableDictionary purchaseableItemData = new CheckableDictionary(data);

			// The rebuilt item has only a pid and a chip count, so its type is chips and its name,
			// image and price-display fields are empty.
			this.twiceIsNiceBaseItem = PurchaseableItem.FromProductDictionary(purchaseableItemData);
		}

		public bool CreateTwiceIsNicePopup(long amount, long quantity)
		{
			if (twiceIsNiceBaseItem == null)
			{
				return false;
			}

			// The lambda reads twiceIsNiceBaseItem and the percentage when the popup is created,
			// not when this method is called. The method returns true as soon as creation has been
			// requested.
			PopupFactory.instance.CreatePopup("TwiceIsNicePopup", (GameObject popup) => 
				{
					TwiceIsNicePopup popupScript = popup.GetComponent<TwiceIsNicePopup>();
					if (null == popupScript)
					{
						Log.instance.Error("TwiceIsNicePopup.CreateTwiceIsNicePopup encountered missing script component={0} on popup={1}, adding missing component", typeof(TwiceIsNicePopup), popup.name);
						popupScript = popup.AddComponent<TwiceIsNicePopup>();
					}

					popupScript.Initialize(this.twiceIsNiceBaseItem, amount, quantity, this.twiceIsNicePercentage);
				}, false);

			return true;
		}

		public void ProcessVerificationResponse(CheckableDictionary response)
		{
			// A null response, or one without TwiceIsNiceInfo, turns the offer off.
			if (response != null && response.Contains(TwiceIsNiceKey))
			{
				CheckableDictionary twiceIsNiceData = response.GetDictionaryCheckable<JSONDictionary>(TwiceIsNiceKey);
				if (twiceIsNiceData == null)
				{
					ShutDownTwiceIsNice();
					return;
				}

				// The percentage is read as a whole number and widened to double, so any
				// fractional part sent by the server is not kept.
				double percentage = twiceIsNiceData.GetLong(PercentageKey, 0);
				long amount = twiceIsNiceData.GetLong(AmountKey, 0);
				string productId = twiceIsNiceData.GetString(ProductIdKey, string.Empty);
				InformCanDoTwiceIsNice(percentage, productId, amount);
			}
			else
			{
				ShutDownTwiceIsNice();
			}
		}

		/// <summary>
		/// Returns true by default; subclasses override this to gate canDoTwiceIsNice.
		/// </summary>
		protected virtual bool CanPurchase()
		{
			return true;
		}
	}
}
