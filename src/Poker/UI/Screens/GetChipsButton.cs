/*
 * Drives the lobby's get-chips button: it shows a free, new or sale pill badge, opens the store
 * when tapped, and serves as the router target that builds the buy page popups. Start registers
 * the BuyPage and BuyPageCustomSale destinations and requests the daily drip and customized sale
 * features, whose callbacks set the badge and choose which destination a tap requests. A tap goes
 * from OnPress and GenerateChipStorePopup to the router, then ShowBuyPagePopup or
 * ShowCustomizedPopup, then the popup factory, whose load callback tags the popup with its
 * requester and watches its display and dismissal. isRequestingPopup blocks taps from the request
 * until the popup reports being displayed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.CustomSale;
using Wellezo.Poker.Features.DailyDrip;
using Wellezo.Poker.StatTracking;
using Wellezo.Poker.UI.Payments;
using Wellezo.Poker.UI.Popups;
using Wellezo.Poker.Unity.CustomSale;

namespace Wellezo.Poker.UI.Screens
{
	public class GetChipsButton : Behavior
	{
		/// <summary>
		/// Page names, destination data keys and requestor values shared with other screens;
		/// ShowBuyPagePopup reads the three keys, and GenerateChipStorePopup sends the same strings
		/// as DestinationRequestorKey and DestinationRequestorBuyButton as literals.
		/// </summary>
		public const string ChipsPage = "chips";
		public const string GoldPage = "gold";
		public const string PurchaseCategoryKey = "purchaseCategory";
		public const string ShouldOverlayKey = "shouldOverlay";
		public const string DestinationRequestorKey = "destinationRequestor";
		public const string DestinationRequestorAppEntry = "app_entry";
		public const string DestinationRequestorRTL = "rtl";
		public const string DestinationRequestorBuyButton = "buy_button";
		public const string DestinationRequestorTableSelector = "table_selector";
		public const string DestinationRequestorLuckyBonus = "lucky_bonus";
		public const string DestinationRequestorSweepstakes = "sweepstakes";
		public const string DestinationRequestorBuyInPopup = "buy_in";
		public const string DestinationRequestorLobbyCard = "lobby_card";
		public const string DestinationRequestorCustomizedSale = "customized_sale";
		public const string DestinationRequestorJumpBustOut = "jump_bust_out";
		public const string DestinationRequestorBustOut = "bust_out";
		public const string DestinationRequestorGenericPopup = "generic_popup";
		public const string DestinationRequestorLoyaltyTooltip = "loyalty_tooltip";
		public const string DestinationRequestorVault = "vault";
		public const string CustomizedSalePopupPrefabName = "CustomizedSalePopup";
		public GameObject pillFree;
		public GameObject pillNew;
		public GameObject pillSale;
		private const string BuyPagePopupName = "BuyPagePopup";

		/// <summary>
		/// Last badge passed to SetBadge; OnPress uses it to decide whether to claim the daily
		/// drip, and it is sent with each tracking call and copied to the buy page tracker.
		/// </summary>
		private GetChipsButton.BadgeState currentBadgeState = GetChipsButton.BadgeState.None;
		/// <summary>
		/// Router destination a tap requests: starts as BuyPage and switches to BuyPageCustomSale
		/// when the customized sale feature overrides the button.
		/// </summary>
		private string buttonDestination = "BuyPage";
		private DailyDripFeature dailyDripFeature;
		/// <summary>
		/// Measures from the tap until a popup load callback; restarted in GenerateChipStorePopup
		/// and stopped in BuyPagePopupLoaded or CustomizedSalePopupLoaded.
		/// </summary>
		private StatTimeTracker buyPageLoadingTimer = new StatTimeTracker();
		/// <summary>
		/// Set when a popup is requested and cleared only by the requested popup's displayed event,
		/// so OnPress ignores taps in between.
		/// </summary>
		private bool isRequestingPopup;
		private Popup requestedPopup;
		/// <summary>
		/// Starting from the empty cancelable lets OnDestroy call Cancel on both without a null
		/// check, whether or not Start replaced them.
		/// </summary>
		private ICancelable dailyDripFeatureRequest = EmptyCancelable.Instance;
		private ICancelable customSaleFeatureRequest = EmptyCancelable.Instance;

		/// <summary>
		/// In-flight data about what created the buy page.
		/// </summary>
		private string inFlightBuyPagePopupCreator;

		/// <summary>
		/// Signature of onBuyPageCreated, which BuyPagePopupLoaded raises only for popups carrying
		/// a BuyPagePopup component.
		/// </summary>
		public delegate void BuyPageCreatedHandler(Popup buyPage);

		public static event BuyPageCreatedHandler onBuyPageCreated;

		public enum BadgeState
		{
			Free = 0,
			New = 1,
			Sale = 2,
			None = 3
		}

		/// <summary>
		/// Maps a badge to its lowercase tracking label; a value outside the enum, such as
		/// (BadgeState)7, falls to the default and reports none.
		/// </summary>
		public static string GetBadgeStateAsZTrackString(GetChipsButton.BadgeState state)
		{
			switch (state)
			{
				case GetChipsButton.BadgeState.Free:
					return "free";
				case GetChipsButton.BadgeState.New:
					return "new";
				case GetChipsButton.BadgeState.Sale:
					return "sale";
				case GetChipsButton.BadgeState.None:
					return "none";
				default:
					return "none";
			}
		}

		// Entities to keep track of customized sale destination data
		private CheckableDictionary customSaleDestinationData;

		/// <summary>
		/// Registers both destinations and requests both features; the feature callbacks may run
		/// after Start returns, so buttonDestination and the badge keep their defaults until then.
		/// </summary>
		public void Start()
		{
			Singleton<PokerRouter>.instance.AddDestination("BuyPage", new PokerRouter.DestinationDelegate(this.ShowBuyPagePopup));
			Singleton<PokerRouter>.instance.AddDestination("BuyPageCustomSale", new PokerRouter.DestinationDelegate(this.ShowCustomizedPopup));
			CasinoApp app = CasinoApp.instance;
			this.dailyDripFeatureRequest = app.features.Request<DailyDripFeature>(new System.Action<Wellezo.Poker.Features.DailyDrip.DailyDripFeature>(this.DailyDripFeatureReady), false);
			this.customSaleFeatureRequest = app.features.Request<Wellezo.Poker.Features.CustomSale.CustomizedSaleFeature>(new System.Action<Wellezo.Poker.Features.CustomSale.CustomizedSaleFeature>(this.OnCustomSaleFeatureLoaded), false);
			// The static validity event lets the destination follow later changes to the sale;
			// OnDestroy removes this handler so the static event stops calling a destroyed button.
			BaseCustomizedSaleFeature.CustomSaleValidityChanged += new BaseCustomizedSaleFeature.CustomSaleValidityChangeHandler(this.OnCustomSaleChanged);
		}

		/// <summary>
		/// Undoes what Start and the load callbacks attached: feature and popup events, both router
		/// destinations, pending feature requests and the static sale event.
		/// </summary>
		public void OnDestroy()
		{
			if (this.dailyDripFeature != null)
			{
				this.dailyDripFeature.DailyDripUpdated -= new DailyDripFeature.DailyDripUpdatedHandler(this.OnDailyDripUpdated);
			}

			if (this.requestedPopup != null)
			{
				this.requestedPopup.displayed -= new Popup.DisplayedEventHandler(this.OnRequestedPopupDisplayed);
				this.requestedPopup.dismissed -= new Popup.DismissedEventHandler(this.OnRequestedPopupDismissed);
				this.requestedPopup = null;
			}

			Singleton<PokerRouter>.instance.RemoveDestination("BuyPage");
			Singleton<PokerRouter>.instance.RemoveDestination("BuyPageCustomSale");
			this.dailyDripFeatureRequest.Cancel();
			this.customSaleFeatureRequest.Cancel();
			BaseCustomizedSaleFeature.CustomSaleValidityChanged -= new BaseCustomizedSaleFeature.CustomSaleValidityChangeHandler(this.OnCustomSaleChanged);
		}

		public void OnPress(bool isDown)
		{
			// Presses that PressInsideSelf rejects, and taps while a popup is pending, return
			// before any timing, claiming or routing.
			if (!this.PressInsideSelf(isDown))
			{
				return;
			}
			if (this.isRequestingPopup)
			{
				return;
			}
			Singleton<BuyPageStatTrackManager>.instance.StartTimer();
			// The free pill's daily chips are collected by the tap that opens the store.
			if (this.currentBadgeState == GetChipsButton.BadgeState.Free)
			{
				this.dailyDripFeature.ClaimDailyDrip(false);
			}
			this.GenerateChipStorePopup();
		}

		/// <summary>
		/// Called once we know that the CustomSale feature exists or not.
		/// </summary>
		/// <param name="saleFeature"></param>
		private void OnCustomSaleFeatureLoaded(CustomizedSaleFeature saleFeature)
		{
			// Only switches to the custom sale destination; switching back to BuyPage is left to
			// OnCustomSaleChanged.
			if(saleFeature.OverrideChipsButtonDestination())
			{
				buttonDestination = "BuyPageCustomSale";
			}
		}

		private void OnCustomSaleChanged()
		{
			// If no cached feature is returned, buttonDestination stays as it is.
			CustomizedSaleFeature customizedSaleFeature = CasinoApp.instance.features.GetCached<CustomizedSaleFeature>();
			if (customizedSaleFeature == null)
			{
				return;
			}

			if (customizedSaleFeature.OverrideChipsButtonDestination())
			{
				buttonDestination = "BuyPageCustomSale";
			}
			else
			{
				buttonDestination = "BuyPage";
			}
		}

		public void GenerateChipStorePopup()
		{
			// Restart then Start begins a fresh measurement for this request.
			this.buyPageLoadingTimer.Restart();
			this.buyPageLoadingTimer.Start();
			Dictionary<string, object> data = new Dictionary<string, object>
			{
				{
					"destinationRequestor",
					"buy_button"
				}
			};
			// buttonDestination names one of the two destinations this component registers in
			// Start, and the dictionary tags the request with requester buy_button.
			Singleton<PokerRouter>.instance.RequestDestination(this.buttonDestination, new CheckableDictionary(data));
			string location = ZTrackUtil.CurrentLocation();
			string badge = GetChipsButton.GetBadgeStateAsZTrackString(this.currentBadgeState);
			// With no current location the click goes to FailedToMakeZTrackCall instead of
			// AppendCounter.
			if (location == null)
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall("purchases", null, "store", location, badge, null, "click", null);
			}
			else
			{
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter("purchases", null, "store", location, badge, null, "click", null, null);
			}
			// The stat manager is given the location even when it is null.
			Singleton<BuyPageStatTrackManager>.instance.ZtrackPhylumName = location;
			Singleton<ZTrackPhpWrapper>.instance.AppendCounter("purchases", null, "store", location, GetChipsButton.GetBadgeStateAsZTrackString(this.currentBadgeState), null, "click", null, null);
		}

		/// <summary>
		/// Subscribes to updates, sets the badge, then records a store view with the badge just
		/// computed, so the view reports the free pill if one is showing.
		/// </summary>
		private void DailyDripFeatureReady(DailyDripFeature dailyDripFeature)
		{
			this.dailyDripFeature = dailyDripFeature;
			this.dailyDripFeature.DailyDripUpdated += new DailyDripFeature.DailyDripUpdatedHandler(this.OnDailyDripUpdated);
			this.UpdateBadgeFromDailyDripData(this.dailyDripFeature);
			string location = ZTrackUtil.CurrentLocation();
			string badge = GetChipsButton.GetBadgeStateAsZTrackString(this.currentBadgeState);
			if (location == null)
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall("purchases", null, "store", location, badge, null, "view", null);
			}
			else
			{
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter("purchases", null, "store", location, badge, null, "view", null, null);
			}
		}

		private void OnDailyDripUpdated(DailyDripFeature newData)
		{
			this.UpdateBadgeFromDailyDripData(newData);
		}

		private void UpdateBadgeFromDailyDripData(DailyDripFeature newData)
		{
			// A null feature logs an error and clears the badge rather than leaving an old pill
			// visible.
			if (newData == null)
			{
				Singleton<Log>.instance.Error("DailyDripData Update Data is null");
				this.SetBadge(GetChipsButton.BadgeState.None);
				return;
			}
			// Free only while the player is eligible and not yet awarded; eligible but awarded, or
			// not eligible, gives None. This path never sets New or Sale.
			if (newData.eligible && !newData.awarded)
			{
				this.SetBadge(GetChipsButton.BadgeState.Free);
				return;
			}
			this.SetBadge(GetChipsButton.BadgeState.None);
		}

		/// <summary>
		/// Router entry for BuyPage; data that is not a CheckableDictionary becomes null, so the
		/// popup opens on chips with no overlay and no requester.
		/// </summary>
		public void ShowBuyPagePopup(string destination, object data)
		{
			this.ShowBuyPagePopup("BuyPagePopup", new PopupFactory.PopupLoadedHandler(this.BuyPagePopupLoaded), data as CheckableDictionary);
		}

		public void ShowCustomizedPopup(string destination, object data)
		{
			// Kept so CustomizedSalePopupLoaded can reopen the standard page with the same
			// parameters.
			customSaleDestinationData = data as CheckableDictionary;
			this.ShowBuyPagePopup("CustomizedSalePopup", new PopupFactory.PopupLoadedHandler(this.CustomizedSalePopupLoaded), customSaleDestinationData);
		}

		/// <summary>
		/// Create the Buy Page popup.
		/// </summary>
		/// <param name="popupName">The prefab name to create a popup of.</param>
		/// <param name="popupHandler">The callback to invoke once the popup has been created.</param>
		/// <param name="destinationParams">The destination parameters for the popup.</param>
		private void ShowBuyPagePopup(string popupName, PopupFactory.PopupLoadedHandler popupHandler, CheckableDictionary destinationParams)
		{
			// The static category is reset to Chips on every request so an earlier choice never
			// carries over; a missing purchaseCategory key also yields Chips. Example: the
			// button's data holds only destinationRequestor buy_button, giving Chips, no overlay
			// and creator buy_button.
			BuyPagePopup.desiredPurchaseCategory = BuyPagePopup.PurchaseCategories.Chips;
			bool shouldOverlay = false;
			if (destinationParams != null)
			{
				BuyPagePopup.desiredPurchaseCategory = destinationParams.GetEnum<BuyPagePopup.PurchaseCategories>("purchaseCategory", BuyPagePopup.PurchaseCategories.Chips);
				shouldOverlay = destinationParams.GetBool("shouldOverlay", false);
				this.inFlightBuyPagePopupCreator = destinationParams.GetString("destinationRequestor", null);
			}
			else
			{
				// Cleared so a requester from an earlier request is not applied to this popup.
				this.inFlightBuyPagePopupCreator = null;
			}
			this.CreateBuyPopupFromPrefabName(popupName, shouldOverlay, popupHandler);
		}

		private void CreateBuyPopupFromPrefabName(string prefabName, bool shouldOverlay, PopupFactory.PopupLoadedHandler popupLoadedHandler)
		{
			// Set before calling the factory so OnPress stays blocked for the whole load.
			this.isRequestingPopup = true;

			// Overlay places the popup over the current one instead of the normal create path;
			// both show a loading overlay.
			if (shouldOverlay)
			{
				Singleton<PopupFactory>.instance.OverlayPopupWithLoadingOverlay(prefabName, popupLoadedHandler, true);
			}
			else
			{
				Singleton<PopupFactory>.instance.CreatePopupWithLoadingOverlay(prefabName, popupLoadedHandler, true);
			}
		}

		/// <summary>
		/// Callback to handle processing once the popup has been loaded.
		/// </summary>
		/// <param name="popupGameObject">The newly loaded Popup.</param>
		private void CustomizedSalePopupLoaded(GameObject popupGameObject)
		{
			// The requester is consumed by this popup before its type is checked; the fallback
			// below reads it again from customSaleDestinationData.
			this.buyPageLoadingTimer.Stop();
			this.SetPopupCreatorOnPopup(popupGameObject);
			CustomSalePopup popup = popupGameObject.GetComponent<CustomSalePopup>();
			// Falls back when the prefab has no CustomSalePopup or it cannot initialize as
			// customizedSale; isRequestingPopup stays set and the timer is not restarted for the
			// second load.
			if (popup == null || !popup.InitializeFromType("customizedSale"))
			{
				// Setup the back button correctly by clobbering the original destination parameters.
				this.ShowBuyPagePopup("BuyPagePopup", new PopupFactory.PopupLoadedHandler(this.BuyPagePopupLoaded), customSaleDestinationData);
				return;
			}

			// Only a successfully initialized sale popup becomes requestedPopup and is watched for
			// display and dismissal.
			this.requestedPopup = popup;
			this.requestedPopup.displayed += new Popup.DisplayedEventHandler(this.OnRequestedPopupDisplayed);
			this.requestedPopup.dismissed += new Popup.DismissedEventHandler(this.OnRequestedPopupDismissed);
		}

		private void OnRequestedPopupDisplayed(Popup sender, PopupDisplayedEventArgs e)
		{
			// Display is the point at which taps are accepted again.
			this.isRequestingPopup = false;
		}

		private void OnRequestedPopupDismissed(Popup sender, PopupDismissedEventArgs e)
		{
			// Clears only if the dismissed popup is still the tracked one, so the popup of a later
			// request is not forgotten.
			if (this.requestedPopup == sender)
			{
				this.requestedPopup = null;
			}
		}

		private void BuyPagePopupLoaded(GameObject popup)
		{
			this.buyPageLoadingTimer.Stop();
			this.SetPopupCreatorOnPopup(popup);
			// requestedPopup becomes this page's BuyPagePopup, which is null if the component is
			// missing; then no events are attached and onBuyPageCreated is not raised.
			this.requestedPopup = popup.GetComponent<BuyPagePopup>();
			if (this.requestedPopup != null)
			{
				this.requestedPopup.displayed += new Popup.DisplayedEventHandler(this.OnRequestedPopupDisplayed);
				this.requestedPopup.dismissed += new Popup.DismissedEventHandler(this.OnRequestedPopupDismissed);
				if (GetChipsButton.onBuyPageCreated != null)
				{
					GetChipsButton.onBuyPageCreated(this.requestedPopup);
				}
			}
			// The tracker receives the badge as it stands at load time, whether or not a
			// BuyPagePopup was found.
			BuyPageTracker component = popup.GetComponent<BuyPageTracker>();
			if (component != null)
			{
				component.badgeState = this.currentBadgeState;
			}
		}

		/// <summary>
		/// Hands the pending requester to the popup and clears it whether or not a Popup component
		/// exists, so each requester reaches at most one popup.
		/// </summary>
		private void SetPopupCreatorOnPopup(GameObject popupGameObject)
		{
			Popup popup = popupGameObject.GetComponent<Popup>();
			if (popup != null)
			{
				popup.SetPopupCreator(this.inFlightBuyPagePopupCreator);
			}
			this.inFlightBuyPagePopupCreator = null;
		}

		/// <summary>
		/// Pills left unassigned in the inspector are skipped.
		/// </summary>
		private void SetPillStates(bool isFreeActive, bool isNewActive, bool isSaleActive)
		{
			if (this.pillFree != null)
			{
				this.pillFree.SetActive(isFreeActive);
			}
			if (this.pillNew != null)
			{
				this.pillNew.SetActive(isNewActive);
			}
			if (this.pillSale != null)
			{
				this.pillSale.SetActive(isSaleActive);
			}
		}

		/// <summary>
		/// Stores the state and shows at most one pill; None and any value outside the enum hide
		/// all three.
		/// </summary>
		public void SetBadge(GetChipsButton.BadgeState state)
		{
			this.currentBadgeState = state;
			switch (state)
			{
				case GetChipsButton.BadgeState.Free:
					this.SetPillStates(true, false, false);
					break;
				case GetChipsButton.BadgeState.New:
					this.SetPillStates(false, true, false);
					break;
				case GetChipsButton.BadgeState.Sale:
					this.SetPillStates(false, false, true);
					break;
				case GetChipsButton.BadgeState.None:
					this.SetPillStates(false, false, false);
					break;
				default:
					this.SetPillStates(false, false, false);
					break;
			}
		}
	}
}
