namespace Wellezo.Poker.Unity.CustomSale
{
	using Wellezo.Casino;
	using Wellezo.Casino.Payments;
	using Wellezo.Casino.Unity;
	using Wellezo.Casino.Unity.DataBinding;
	using Wellezo.Casino.Unity.UI.Popups;
	using Wellezo.Casino.Utility;
	using Wellezo.Poker.Features.CustomSale;
	using Wellezo.Poker.UI.Payments;
	using Unity = UnityEngine;
	using Wellezo.Casino.Tracking.ZTrack;
	using Wellezo.Poker.StatTracking;

	/// <summary>
	/// Chip product item creator button. This is the prefab is though the button element is a part of the cell to track clicks.<see cref="BuyPageItem"/>.
	/// </summary>
	public sealed class CustomizedSaleItemCreatorButton : Behavior, IDictionaryDataBindingUpdater
	{
		/// <summary>
		/// The dictionary key of the packages.
		/// </summary>
		[Unity.SerializeField]
		private string dictionaryKey;

		/// <summary>
		/// The popup creator setting pair key from hawkeye.
		/// </summary>
		[Unity.SerializeField]
		private string popupCreatorKey = "popupCreator";

		/// <summary>
		/// The sale type setting pair key from hawkeye.
		/// </summary>
		[Unity.SerializeField]
		private string saleTypeKey = "customSaleType";

		/// <summary>
		/// The popup key that holds whatever popup is served.
		/// </summary>
		[Unity.SerializeField]
		private string popupKey = "popup";

		/// <summary>
		/// The popup creator got from the reward message.
		/// </summary>
		private string popupCreator;

		/// <summary>
		/// The sale type got from the reward message.
		/// </summary>
		private string saleType;

		/// <summary>
		/// Set from the "popup" entry and dismissed when a grant or purchase callback arrives.
		/// </summary>
		private Popup parentPopup;

		/// <summary>
		/// The package information currently set to this creator.
		/// </summary>
		private CustomSalePackage saleItem;
		
		/// <summary>
		/// The analytics counter and genus for sale clicks, passed to every tracking call.
		/// </summary>
		private const string ZTrackCounter = "flow";
		private const string ZTrackGenus = "click";

		private const string GrantConfirmationPopup = "PurchaseConfirmation";
		private const string ChipGrantFailedTitleKey = "chipGrant.failure.title";
		private const string ChipGrantFailedBodyKey = "chipGrant.failure.body";
		private const string ChipGrantSuccessTitleKey = "chipGrant.success.title";
		private const string ChipGrantSuccessBodyKey = "chipGrant.success.grantMessage";
		private const string ChipGrantSuccessBonusKey = "chipGrant.success.bonusMessage";
		private const string BundleGrantSuccessBonusKey = "bundleGrant.success.bonusMessage";
		
		/// <summary>
		/// Awake this instance.
		/// </summary>
		private void Awake()
		{
			Behavior.AssertTrue(!string.IsNullOrEmpty(this.dictionaryKey), "Invalid dictionary key!");
		}
		
		/// <summary>
		/// Used by the TableComponent to update the data in this prefab.
		/// 
		/// </summary>
		public void UpdateFromDictionary(CheckableDictionary dictionary)
		{
			// A null dictionary or a missing package logs an error and keeps everything from the
			// previous update.
			if (dictionary == null)
			{
				Singleton<Log>.instance.Error("CustomizedSaleItemCreatorButton.UpdateFromDictionary: invalid data being passed in.");
				return;
			}

			CustomSalePackage package = dictionary.GetObject(this.dictionaryKey) as CustomSalePackage;
			if (package == null)
			{
				Singleton<Log>.instance.Error("CustomizedSaleItemCreatorButton.UpdateFromDictionary: no item data found in dictionary. key={0}",
				                              this.dictionaryKey);
				return;
			}

			this.saleItem = package;
			// Optional keys overwrite only when present, so values from an earlier update survive
			// a dictionary without them.
			if (dictionary.Contains(this.popupCreatorKey))
			{
				this.popupCreator = dictionary.GetString(this.popupCreatorKey, string.Empty);
			}

			if (dictionary.Contains(this.saleTypeKey))
			{
				this.saleType = dictionary.GetString(this.saleTypeKey, string.Empty);
			}
			
			if (dictionary.Contains(this.popupKey))
			{
				// A value that is not a Popup sets the parent to null.
				this.parentPopup = dictionary.GetObject(this.popupKey) as Popup;
			}
		}
		
		/// <summary>
		/// Called when the card object is pressed.
		/// </summary>
		/// <param name="isDown">If set to <c>true</c> is down.</param>
		public void OnPress(bool isDown)
		{
			if (this.PressInsideSelf(isDown) && this.saleItem != null)
			{
				CustomSalePackage.GrantPackageHandler handler;
				// Purchase packages only dismiss the parent popup on completion. Other packages
				// also show a confirmation or failure popup.
				if (this.saleItem.GetPackageType() == PackageType.PurchasablePackage)
				{
					handler = new CustomSalePackage.GrantPackageHandler(this.OnPurchasePackageComplete);
				}
				else
				{
					handler = new CustomSalePackage.GrantPackageHandler(this.OnPackageGranted);
				}
				
				// Tracking happens only when the grant request was started.
				if (this.saleItem.GrantPackageAsync(handler))
				{
					this.TrackItemSelection();
				}
			}
		}
		
		/// <summary>
		/// Raises the package granted event. Callback for CustomSale package grants.
		/// </summary>
		/// <param name="success">If set to <c>true</c> success.</param>
		/// <param name="type">Type.</param>
		/// <param name="grantAmount">Grant amount.</param>
		/// <param name="grantData">Grant data.</param>
		private void OnPackageGranted(bool success, GrantType type, long grantAmount, CheckableDictionary grantData = null)
		{
			// The parent popup is dismissed for both outcomes, before the result popup is shown.
			if (this.parentPopup != null)
			{
				this.parentPopup.Dismiss();
			}
			
			if (!success)
			{
				this.ShowGrantFailurePopup();
				return;
			}
			
			this.ShowGrantConfirmPopup(grantAmount);

		}

		/// <summary>
		/// Raises the purchase package complete event. Callback for CustomSale purchase (bundle) packages.
		/// </summary>
		/// <param name="success">If set to <c>true</c> success.</param>
		/// <param name="type">Type.</param>
		/// <param name="grantAmount">Grant amount.</param>
		/// <param name="grantData">Grant data.</param>
		private void OnPurchasePackageComplete(bool success, GrantType type, long grantAmount, CheckableDictionary grantData = null)
		{
			if (this.parentPopup != null)
			{
				this.parentPopup.Dismiss();
			}
		}

		private string GetBonusStringForBundle(CheckableDictionary grantData)
		{
			// Types with no bundle item stay at zero.
			long gold = 0;
			long xp = 0;
			
			CheckableList itemList = grantData.GetArrayCheckable<CheckableList>("bundleItems");
			BundleItem item;
			// Entries that are not a BundleItem are skipped. Each matching item replaces the total
			// rather than adding to it: gold items of 100 then 200 give 200. Example: Gold 500 and
			// Xp 20 format the bonus text with 500 and 20.
			for (int i = 0, count = itemList.Count; i < count; i++)
			{
				item = itemList.GetObject(i) as BundleItem;
				if (item == null)
				{
					continue;
				}
				
				if (item.itemType == BundleItem.ItemType.Gold)
				{
					gold = item.amount;
				}
				else if (item.itemType == BundleItem.ItemType.Xp)
				{
					xp = item.amount;
				}
			}

			return BundleGrantSuccessBonusKey.ZLocalize(gold, xp);
		}

		/// <summary>
		/// Shows the grant failure popup.
		/// </summary>
		private void ShowGrantFailurePopup()
		{
			// Title and body are localized, and the popup gets no button callback.
			Singleton<PopupFactory>.instance.CreateOneButtonErrorPopup(
				ChipGrantFailedTitleKey.ZLocalize(), 
				ChipGrantFailedBodyKey.ZLocalize(), 
				null);
		}
		
		/// <summary>
		/// Shows the grant confirm popup.
		/// </summary>
		/// <param name="grantAmount">Grant amount.</param>
		private void ShowGrantConfirmPopup(long grantAmount)
		{
			Singleton<PopupFactory>.instance.CreatePopup(GrantConfirmationPopup, 
			                                             delegate (Unity.GameObject popup)
			{
				// Configured only if the created popup holds a PurchaseConfirmation. Otherwise it
				// is left as created.
				PurchaseConfirmation confirmation = popup.GetComponentInChildren<PurchaseConfirmation>();
				if (confirmation != null)
				{
					// Guest upgrade is turned off for grants, and the final argument passes 0.
					confirmation.enableGuestUpgrade = false;
					confirmation.PopulatePopupWithChipGrantData(
						ChipGrantSuccessTitleKey.ZLocalize(),
						ChipGrantSuccessBodyKey.ZLocalize(),
						grantAmount,
						0);
				}
			},
			true);
		}

		/// <summary>
		/// Track this item selection.
		/// </summary>
		private void TrackItemSelection()
		{
			string appVersion = ZTrackUtil.AppVersion();
			string packageId = string.Empty;
			if (this.saleItem == null)
			{
				Singleton<Log>.instance.Error("CustomizedSaleItemCreatorButton.TrackItemSelection: invalid saleItem");
			}
			else
			{
				packageId = this.saleItem.GetPackageId();
			}
			
			// An empty app version or package id sends the same values to FailedToMakeZTrackCall
			// instead of the counter.
			if (string.IsNullOrEmpty(appVersion) || string.IsNullOrEmpty(packageId))
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall(CustomizedSaleItemCreatorButton.ZTrackCounter, 
				                                        null, 
				                                        this.saleType, 
				                                        this.popupCreator, 
				                                        packageId, 
				                                        appVersion, 
				                                        CustomizedSaleItemCreatorButton.ZTrackGenus);
			}
			else
			{
				// The argument order differs from the buy page: sale type, popup creator, package
				// id and app version fill the slots after the count.
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter(CustomizedSaleItemCreatorButton.ZTrackCounter, 
				                                                   null, 
				                                                   this.saleType, 
				                                                   this.popupCreator, 
				                                                   packageId, 
				                                                   appVersion, 
				                                                   CustomizedSaleItemCreatorButton.ZTrackGenus);
			}
		}
	}
}
