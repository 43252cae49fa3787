/*
 * Shows the chips or gold buy page from one shared table data source. Awake picks the category:
 * chips in bust-out flow, otherwise the static desiredPurchaseCategory. It then requests five
 * features, whose callbacks fill in the sale headline text, sweepstakes flag, loyalty banner and
 * spin-to-win banner. The sale-feature callback triggers the first UpdateProductPage. The table's
 * initialized event refreshes the headline and raises onBuyPageInitialized once. Failures are
 * recorded through SetDisplayStatus for trackers to read on display, and any completed purchase
 * dismisses the popup.
 */
using UnityEngine;
using System;
using Wellezo.Casino;
using Wellezo.Casino.Loyalty;
using Wellezo.Casino.Payments;
using Log = Wellezo.Casino.Singleton<Wellezo.Casino.Log>;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Payments;
using Wellezo.Poker.Features.SpinToWin;
using Wellezo.Casino.Unity.UI;
using Wellezo.Poker.Features;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Poker.Features.CompetitionEvents;
using Wellezo.Casino.Loyalty.DataModels;
using Wellezo.Poker.Sweepstakes;
using Wellezo.Poker.UI.Messaging;
using Wellezo.Poker.UI.Payments;

namespace Wellezo.Poker.UI.Popups
{
    public class BuyPagePopup : OneButtonPopup
	{
		#region Defines
		/// <summary>
		/// These reason strings become ztrackErrorMessage; NoProducts is also compared in
		/// UpdateHeadline to undo its Fail status.
		/// </summary>
		public const string NoCategory 	= "Invalid Purchase Category";
		public const string NoProducts 	= "No products to display";
		public const string NoPackageAmount = "Bust out flow has no package amount";

		public const string NoMessagingManager   = "Messaging manager not loaded successfully";
		public const string NoSaleItemFeature    = "Sale item feature not loaded successfully";
		public const string NoSweepstakes   = "Sweepstakes not loaded successfully";

		public const string BuyPageHeadlineLabelChipsKey = "buychips.titleLabel";
		public const string BuyPageHeadlineLabelChipsBustOutFlowKey = "buychips.titleLabel.bustOutFlow";
		public const string BuyPageHeadlineLabelChipsBustOutFlowNoAmountKey = "buychips.titleLabel.bustOutFlowNoAmount";
		public const string BuyPageHeadlineLabelSweepstakesOnFlowKey = "buychips.titleLabel.sweepstakesOn";
		public const string BuyPageHeadlineLabelGoldKey = "buygold.titleLabel";

		public enum PurchaseCategories
		{
			Chips,
			Gold
		};

		public delegate void GoldButtonClickedHandler ();
		public event GoldButtonClickedHandler GoldButtonClicked;

		public delegate void ChipsButtonClickedHandler ();
		public event ChipsButtonClickedHandler ChipsButtonClicked;
		
		public delegate void BuyPageInitializationHandler ();
		public event BuyPageInitializationHandler onBuyPageInitialized;

		public enum DisplaySuccess
		{
			Complete,
			Partial,
			Fail
		};
		#endregion

		#region object members
		public const string Name = "BuyPagePopup";	
		public PurchaseCategories currentPurchaseCategory;
		
		/// <summary>
		/// Callers set this static before the popup is created. Awake reads it and Start resets it
		/// to Chips, so it applies to one opening only.
		/// </summary>
		public static PurchaseCategories desiredPurchaseCategory = PurchaseCategories.Chips;
		
		public UILabel headlineLabel;
		public UILabel noAvailablePackagesLabel;

		/// <summary>
		/// Starts as Complete in Awake. Each SetDisplayStatus call overwrites both this and
		/// ztrackErrorMessage, so the last reported reason wins.
		/// </summary>
		public DisplaySuccess displaySuccess { get; private set; }
		public string ztrackErrorMessage     { get; private set; }
		
		public GameObject getChipsButton;
		public GameObject getGoldButton;

		protected PokerSaleItemsFeature saleItemsFeature;

		public DynamicTableView buyPageTableView;
		public BuyPageTableDataSource buyPageItemsDataSource;
		private DynamicTableDataSource productDataSource;
		private int productCount;

		public const string ChipProductUnavailableMessage = "message.ChipProductUnavailable.message";
		public const string GoldProductUnavailableMessage = "message.GoldProductUnavailable.message";
		/// <summary>
		/// Localization key for the empty-table message, chosen per category in UpdateProductPage.
		/// </summary>
		private string productUnavailableMessage = string.Empty;

		/// <summary>
		/// A value above zero means bust-out flow. Awake copies it into the internal field before
		/// Start zeroes the static, so this instance keeps the value after the reset.
		/// </summary>
		public static long bustOutFlowMaxBuyIn;
		private long bustOutFlowMaxBuyInInternal;
		
		/// <summary>
		/// Guards onBuyPageInitialized so the table's initialized event raises it only the first
		/// time.
		/// </summary>
		private bool isBuyPageInitialized;
		private bool isSweepstakesActive = false;
		
		[SerializeField, RequireField]
		private UILabel loyaltyMultiplierLabel;
		
		[RequireField, SerializeField]
		private GameObject loyaltyHeaderContainer;
		
		[RequireField, SerializeField]
		private GameObject loyaltyStatusContainer;

		[SerializeField, RequireField]
		private GameObject spinToWinHeader;

		[RequireField, SerializeField]
		private UILabel spinToWinMultiplierLabel;

		private const string SpinToWinBannerLocKey = "stw.banner.body.label2";
		
		/// <summary>
		/// Starts as an empty cancelable, so OnDestroy always has something to cancel.
		/// </summary>
		private ICancelable featuresFeatureRequest = EmptyCancelable.Instance;
		
		public const string BuyPageLoyaltyMultiplierKey = "buychips.loyaltyMultiplier";
		public const string BuyPageChipsKey = "buychips.chips";
		public const string BuyPageGoldKey = "buychips.gold";
		#endregion

		#region Monobehaviour
		/// <summary>
		/// The internal bust-out value must be copied before IsInBustOutFlow is called below, since
		/// that check reads the copy and not the static.
		/// </summary>
		public void Awake()
		{
			Behavior.AssertTrue(headlineLabel != null, "this.headlineLabel was null", "BuyPage", "popup", "purchasing");
			Behavior.AssertTrue(noAvailablePackagesLabel != null, "this.noAvailablePackagesLabel was null", "BuyPage", "popup", "purchasing");
			Behavior.AssertTrue(null != buyPageTableView, "this.buyPageTableView was null", "BuyPage", "popup", "purchasing");
			Behavior.AssertTrue(null != buyPageItemsDataSource, "this.buyPageItemsDataSource was null", "BuyPage", "popup", "purchasing");

			displaySuccess = DisplaySuccess.Complete;
			isBuyPageInitialized = false;
			bustOutFlowMaxBuyInInternal = bustOutFlowMaxBuyIn;

			if (IsInBustOutFlow())
			{
				currentPurchaseCategory = PurchaseCategories.Chips;
			}
			else
			{
				currentPurchaseCategory = desiredPurchaseCategory;
			}
			// Subscribed before the feature requests, so table initialization that happens while
			// features are loading still updates the headline.
			buyPageTableView.onTableInitialized += OnBuyPageTableViewInitialized;
			saleItemsFeature = null;

			//request the features needed to configure the buy page and messaging manager
			var featureRegistry = CasinoApp.instance.features;
			// One composite handle, so the single Cancel in OnDestroy covers all five pending
			// requests.
			featuresFeatureRequest = CompositeCancelable.From (
				featureRegistry.Request<PokerSaleItemsFeature>(OnSaleFeatureInitialized, OnSaleFeatureFailed),
				featureRegistry.Request<AjaxMessagingManager>(OnMessagingManagerInitialized, OnMessagingManagerFailed),
				featureRegistry.Request<SweepstakesFeature>(OnSweepstakesInitialized,OnSweepstakesFailed),
				featureRegistry.RequestAndSubscribe<LoyaltyFeature>(OnLoyaltyInitialized, OnLoyaltyFailed),
				featureRegistry.Request<Features.SpinToWin.SpinToWinFeature>(OnSpinToWinInitialized, OnSpinToWinFailed));


			// Unsubscribed in OnDestroy.
			PurchaseManager.instance.purchaseCompleted += OnPurchaseCompleted;
		}
		
		/// <summary>
		/// Resets the statics after Awake has consumed them. For example, if a caller sets
		/// bustOutFlowMaxBuyIn to 5000, this instance stays in bust-out flow, while the next
		/// opening without a new value does not.
		/// </summary>
		public override void Start()
		{
			base.Start();
			desiredPurchaseCategory = PurchaseCategories.Chips;
			bustOutFlowMaxBuyIn = 0;
		}
		
		public override void OnDestroy()
		{
			buyPageTableView.onTableInitialized -= OnBuyPageTableViewInitialized;
			PurchaseManager.instance.purchaseCompleted -= OnPurchaseCompleted;
			
			var features = CasinoApp.instance.features;
			// OnLoyaltyInitialized subscribed to the cached feature, so the handler is removed
			// from that same cached instance here.
			var loyaltyFeature = features.GetCached<LoyaltyFeature>();
			if (loyaltyFeature != null)
			{
				loyaltyFeature.loyaltyDataFetched -= OnLoyaltyDataFetched;
			}
			
			featuresFeatureRequest.Cancel();
			
			base.OnDestroy();
		}
		#endregion
		
		#region Popup overrides
		protected override PopupDisplayedEventArgs OnDisplayed()
		{
			return PopupDisplayedEventArgs.EmptyInstance;
		}
		#endregion

		#region Object methods
		/// <summary>
		/// Re-runs the headline because the cell count is only reliable once the table reports
		/// initialized, which can flip a NoProducts failure back to Complete.
		/// </summary>
		private void OnBuyPageTableViewInitialized(DynamicTableView view)
		{		
			UpdateHeadline(currentPurchaseCategory);
			
			if (!isBuyPageInitialized)
			{
				isBuyPageInitialized = true;
				if (onBuyPageInitialized != null)
				{
					onBuyPageInitialized();
				}
			}
		}

		/// <summary>
		/// Both categories use buyPageItemsDataSource and differ only in productType and message
		/// key. The visible switch button is the one for the other category. An invalid category
		/// returns before the table is touched, leaving the data source null and the count zero.
		/// The count is taken only from an initialized source; otherwise it stays zero until
		/// UpdateHeadline reads it again.
		/// </summary>
		private void UpdateProductPage(PurchaseCategories category)
		{
			productDataSource = null;
			productCount = 0;
			switch (category)
			{
			case PurchaseCategories.Chips:
				productDataSource = buyPageItemsDataSource;			
				buyPageItemsDataSource.productType = PurchaseableItem.ProductType.PurchaseableItem;
				productUnavailableMessage = ChipProductUnavailableMessage;
				getChipsButton.SetActive(false);
				getGoldButton.SetActive(true);
				break;

			case PurchaseCategories.Gold:
				productDataSource = buyPageItemsDataSource;
				buyPageItemsDataSource.productType = PurchaseableItem.ProductType.GoldProduct;
				productUnavailableMessage = GoldProductUnavailableMessage;
				getChipsButton.SetActive(true);
				getGoldButton.SetActive(false);
				break;

			default:
				Log.instance.Error("Invalid PurchaseCategories={0}", category);
				SetDisplayStatus(NoCategory, DisplaySuccess.Fail);
				return;
			}

			buyPageTableView.SetDataSource(productDataSource);

			if (productDataSource != null && productDataSource.IsInitialized())
			{
				productCount = productDataSource.GetCellCount();
			}
			
			// Set before UpdateHeadline and the loyalty text, because both read
			// currentPurchaseCategory.
			currentPurchaseCategory = category;
			UpdateHeadline(category);

			LoyaltyFeature loyaltyFeature = CasinoApp.instance.features.GetCached<LoyaltyFeature>();
			if (loyaltyFeature != null)
			{
				SetLoyaltyMultiplierInfoText(loyaltyFeature.GetCurrentTierBenefits());
			}
		}

		/// <summary>
		/// With zero or fewer cells, the headline is blanked, the unavailable message is shown and
		/// NoProducts/Fail is recorded. With cells, the message is cleared. Status returns to
		/// Complete only if the last reason was NoProducts, so other failures persist. After that
		/// reset, ztrackErrorMessage still holds NoProducts.
		/// </summary>
		protected virtual void UpdateHeadline(PurchaseCategories category)
		{
			switch (category)
			{
			case PurchaseCategories.Chips:
				headlineLabel.text = GetChipsHeadlineText();
				break;
							
			case PurchaseCategories.Gold:
				headlineLabel.text = GetGoldHeadlineText();
				break;

			default:
				Log.instance.Error("Invalid PurchaseCategories={0}", category);
				SetDisplayStatus(NoCategory, DisplaySuccess.Fail);
				return;
			}

			if (productDataSource != null && productDataSource.IsInitialized())
			{
				productCount = productDataSource.GetCellCount();
			}

			if( productCount <= 0)
			{
				headlineLabel.text = string.Empty;
				noAvailablePackagesLabel.text = productUnavailableMessage.ZLocalize();
				SetDisplayStatus(NoProducts, DisplaySuccess.Fail);
			}
			else
			{
				noAvailablePackagesLabel.text = string.Empty;

				// Reset fail status.
				if (NoProducts == ztrackErrorMessage)
				{
					displaySuccess = DisplaySuccess.Complete;
				}
			}
		}

		/// <summary>
		/// Priority is bust-out flow, then sweepstakes, then the sale feature's chips text, then
		/// the default key. In bust-out flow with no qualifying package, a generic headline is
		/// returned and Partial is recorded.
		/// </summary>
		protected virtual string GetChipsHeadlineText()
		{
			if (IsInBustOutFlow())
			{
				string chipPackageAmount = GetBustOutFlowMaxBuyInChipPackageName();
				if (chipPackageAmount != null)
				{
					return BuyPageHeadlineLabelChipsBustOutFlowKey.ZLocalize(chipPackageAmount);
				}
				else
				{
					SetDisplayStatus(NoPackageAmount, DisplaySuccess.Partial);
					return BuyPageHeadlineLabelChipsBustOutFlowNoAmountKey.ZLocalize();
				}
			}
			else if(isSweepstakesActive)
			{
				return BuyPageHeadlineLabelSweepstakesOnFlowKey.ZLocalize();
			}
			else
			{
				if (saleItemsFeature != null && !String.IsNullOrEmpty(saleItemsFeature.HeadlineTextChips))
				{
					return saleItemsFeature.HeadlineTextChips;
				}
				else
				{
					return BuyPageHeadlineLabelChipsKey.ZLocalize();
				}
			}
		}

		protected virtual string GetGoldHeadlineText()
		{
			// Gold has no bust-out or sweepstakes variant; only sale-feature text or the default
			// key.
			if (saleItemsFeature != null && !String.IsNullOrEmpty(saleItemsFeature.HeadlineTextGold))
			{
				return saleItemsFeature.HeadlineTextGold;
			}
			else
			{
				return BuyPageHeadlineLabelGoldKey.ZLocalize();
			}
		}

		/// <summary>
		/// The page is switched before the event fires, so subscribers reading
		/// currentPurchaseCategory already see Gold.
		/// </summary>
		private void OnGoldButtonClick()
		{
			UpdateProductPage(PurchaseCategories.Gold);
			if (this.GoldButtonClicked != null)
			{
				this.GoldButtonClicked();
			}
		}

		private void OnChipsButtonClick()
		{
			UpdateProductPage(PurchaseCategories.Chips);
			if (ChipsButtonClicked != null)
			{
				ChipsButtonClicked();
			}
		}

		/// <summary>
		/// Hides both switch buttons and only stores the message key; the label itself is not
		/// written here. onBuyPageInitialized is raised directly, without the isBuyPageInitialized
		/// guard.
		/// </summary>
		private void ShowChipsPackageUnavailableBuyPage()
		{
			headlineLabel.text = string.Empty;
			productUnavailableMessage = ChipProductUnavailableMessage;
			getChipsButton.SetActive(false);
			getGoldButton.SetActive(false);
			if (onBuyPageInitialized != null)
			{
				onBuyPageInitialized();
			}
		}

		/// <summary>
		/// This callback performs the first UpdateProductPage, using the category chosen in Awake.
		/// </summary>
		private void OnSaleFeatureInitialized(PokerSaleItemsFeature saleItemsFeature)
		{
			this.saleItemsFeature = saleItemsFeature;
			UpdateProductPage(currentPurchaseCategory);
		}
		
		private void OnSaleFeatureFailed()
		{
			// Not very bad if sales feature is not loaded if {buychips.titleLabel} and {CategoryX_Name} localization are set in diffStore.
			SetDisplayStatus (NoSaleItemFeature, DisplaySuccess.Partial);
			ShowChipsPackageUnavailableBuyPage();
		}
		
		private void OnMessagingManagerInitialized(AjaxMessagingManager msgMgr)
		{
			// Forwards this popup's dismissal to the messaging manager once that feature is
			// available.
			dismissed += msgMgr.OnBuyPageDismissed;
		}
		
		private void OnMessagingManagerFailed()
		{
			SetDisplayStatus(NoMessagingManager, DisplaySuccess.Partial);
			Log.instance.Error("Error in BuyPagePopup::OnMessagingManagerFailed: feature not loaded correctly!");
		}

		public bool IsInBustOutFlow()
		{
			return bustOutFlowMaxBuyInInternal > 0;
		}

		private void OnSweepstakesInitialized(SweepstakesFeature sweepstakesFeature)
		{			
			// Read only when the chips headline is next built; this callback does not rebuild it.
			isSweepstakesActive = sweepstakesFeature.isActive;
		}
		
		private void OnSweepstakesFailed()
		{
			// Since this feature is new, it not being loaded means:
			// a. the server does not have this feature code
			// b. the feature has been turned off
			// c. something else went wrong (network, db...)
			// {buychips.titleLabel} set in diffStore, so still acceptable.
			SetDisplayStatus (NoSweepstakes, DisplaySuccess.Partial);
			Log.instance.Error("Error in BuyPagePopup:OnSweepstakesFailed: feature is not successfully loaded.");
		}
		
		private void OnLoyaltyInitialized(LoyaltyFeature loyaltyFeature)
		{
			loyaltyHeaderContainer.SetActive(true);
			loyaltyStatusContainer.SetActive(true);
			// Removing before adding keeps a single subscription if this callback runs more than
			// once.
			loyaltyFeature.loyaltyDataFetched -= OnLoyaltyDataFetched;
			loyaltyFeature.loyaltyDataFetched += OnLoyaltyDataFetched;
			SetLoyaltyMultiplierInfoText(loyaltyFeature.GetCurrentTierBenefits());
		}
		
		private void OnLoyaltyFailed() 
		{
			loyaltyHeaderContainer.SetActive(false);
			loyaltyStatusContainer.SetActive(false);
		}
		
		private void OnSpinToWinInitialized(Features.SpinToWin.SpinToWinFeature feature)
		{
			if (feature.hasEligiblePackagesOnBuyPage)
			{
				spinToWinHeader.SetActive(true);

				// Converts the multiplier to a percentage for the banner; for example, 0.25
				// becomes 25.
				float multiplierPercent = feature.maxMultiplier * 100;
				spinToWinMultiplierLabel.text = SpinToWinBannerLocKey.ZLocalize(multiplierPercent);
			}
			else
			{
				OnSpinToWinFailed();
			}
		}

		private void OnSpinToWinFailed()
		{
			spinToWinHeader.SetActive(false);
		}
		
		private void OnLoyaltyDataFetched(bool success) 
		{
			// Failed fetches leave the current banner text unchanged.
			if (!success)
			{
				return;
			}
			
			LoyaltyFeature loyaltyFeature = CasinoApp.instance.features.GetCached<LoyaltyFeature>();
			if (loyaltyFeature != null)
			{
				SetLoyaltyMultiplierInfoText(loyaltyFeature.GetCurrentTierBenefits());
			}
		}

		/// <summary>
		/// The header is hidden first and shown again only when the multiplier for the current
		/// category is above zero. Null benefits, or a category matching neither branch (empty
		/// benefit name), leave it hidden.
		/// </summary>
		private void SetLoyaltyMultiplierInfoText(TierBenefits currentLoyaltyTierBenefits)
		{
			loyaltyHeaderContainer.SetActive(false);
			if (currentLoyaltyTierBenefits == null)
			{
				return;
			}

			string benefitName = string.Empty;
			string productType = string.Empty;
			if (currentPurchaseCategory == PurchaseCategories.Chips)
			{
				benefitName = LoyaltyFeature.SupportedBenefitsName.chipPurchase.ToString();
				productType = BuyPageChipsKey.ZLocalize();
			}
			else if (currentPurchaseCategory == PurchaseCategories.Gold)
			{
				benefitName = LoyaltyFeature.SupportedBenefitsName.goldPurchase.ToString();
				productType = BuyPageGoldKey.ZLocalize();
			}

			double multiplierPercent = currentLoyaltyTierBenefits.GetBenefitMultiplierPercent(benefitName);
			if (multiplierPercent > 0)
			{
				loyaltyMultiplierLabel.text = BuyPageLoyaltyMultiplierKey.ZLocalize(multiplierPercent, productType);
				loyaltyHeaderContainer.SetActive(true);
			}
		}

		/// <summary>
		/// Walks cells in table order and stops at the first product whose quantity is below the
		/// buy-in. Each qualifying product overwrites the amount and the highlight index. For
		/// quantities 10000, 5000 and 2000 with a buy-in of 4000, the result is 5000's formatted
		/// amount with index 1. The result is null if the first product already falls short.
		/// </summary>
		private string GetBustOutFlowMaxBuyInChipPackageName()
		{
			string chipPackageAmount = null;

			if (IsInBustOutFlow() && buyPageItemsDataSource != null)
			{
				int cellCount = buyPageItemsDataSource.GetCellCount();

				for (int i = 0; i < cellCount; ++i)
				{
					CheckableDictionary cellData = buyPageItemsDataSource.GetTableCellDataAtIndex(i);
					if (cellData != null)
					{
						var chipProductObject = cellData.GetObject("ChipProductObject") as PurchaseableItem;
						if (chipProductObject != null)
						{
							if (chipProductObject.quantity < bustOutFlowMaxBuyInInternal)
							{
								break;
							}
							chipPackageAmount = chipProductObject.quantity.FormatLongForDollarCurrency();
							buyPageItemsDataSource.itemIndexToHighlight = i;
						}
					}
				}
			}

			return chipPackageAmount;
		}

		/// <summary>
		/// Fires for any completed purchase, whatever its category. It broadcasts the PlayMaker
		/// event before dismissing.
		/// </summary>
		private void OnPurchaseCompleted(long chipAmount, long goldAmount, long loyaltyPoints, long quantity, PurchaseableItem.ProductType productType, string purchasedItemId, PurchaseableItem item)
		{
			PlayMakerFSM.BroadcastEvent("PurchaseCompleted");
			Dismiss();
		}
		#endregion

		public void AutoDismiss()
		{
			Dismiss();
		}

		/// <summary>
		/// Public so other code can record a display outcome; it overwrites any earlier status and
		/// reason.
		/// </summary>
		public void SetDisplayStatus(string reason, DisplaySuccess status)
		{
			displaySuccess = status;
			ztrackErrorMessage = reason;
		}
	}
}
