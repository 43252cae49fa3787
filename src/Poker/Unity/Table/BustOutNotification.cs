//**
//* Bust Out Notification
//*/

using System;
using UnityEngine;
using System.Collections.Generic;

using Wellezo.Casino;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Tracking.ZTrack;

using Wellezo.Poker.Auth;
using Wellezo.Poker.Features;
using Wellezo.Poker.Features.CustomSale;
using Wellezo.Poker.Features.Zade;
using Wellezo.Poker.Player;
using Wellezo.Poker.Table;
using Wellezo.Poker.UI.Payments;
using Wellezo.Poker.UI.Popups;
using Wellezo.Poker.UI.Screens;
using Wellezo.Poker.Unity.CustomSale;

namespace  Wellezo.Poker.Unity.Table
{
    /// <summary>
    /// Runs the flow for a user who has run out of chips at a poker table. On bust out it requests
    /// a customized bust-out sale and falls back to the buy page if that fails. After a purchase it
    /// rebuys into the reserved seat or jumps tables. Dismissing the offers without enough chips
    /// stands the user up. A sit-out with an empty stack but enough bankroll shows a buy-in popup
    /// instead.
    /// </summary>
    public class BustOutNotification : Behavior, IEventListener
    {
        /// <summary>
        /// This metadata key is sent with the sale request; its value says whether a rewarded ad
        /// can currently be shown.
        /// </summary>
        private const string HasW2EVideoKey = "hasW2EVideo";

        private const string Channel = "BustOutNotification";

        /*ZTrack constants*/
        private const string ZTrackTable = "table";
        private const string ZTrackPlay = "play";
        private const string ZTrackHoldem = "holdem";
        private const string ZTrackHoldemOutOfChips = "holdem_ooc";
        private const string ZTrackStoodUp = "stood_up";

        /// <summary>
        /// Holds the pending CustomizedSaleFeature request and starts as EmptyCancelable so Cancel
        /// can always be called. It is cancelled before each new request and in OnDestroy, so a
        /// stale callback cannot start a second sale flow.
        /// </summary>
        private Wellezo.Casino.Utility.ICancelable customizedSaleFeatureRequest = EmptyCancelable.Instance;

        /// <summary>
        /// Stores the seat held when the bust out happened, which BuyIn uses after a purchase; it
        /// is -1 when no seat is reserved.
        /// </summary>
        private int reservedSeatNumber;

        //This is used when we bust out, the user is reseated automatically and we do not need to show another buy in popup
        private bool isSeatedAfterBustOut;
        private const string BustOutSaleType = "BustOut";

        //Storing configurations when the user busts out
        private long minimumBuyIn;
        /// <summary>
        /// Cached at Start and on PokerRefreshTable. The minimum decides between standing up and
        /// rebuying; the maximum caps the rebuy amount and is handed to the buy page.
        /// </summary>
        private long maximumBuyIn;
        private TableConfiguration.GameType gameType;

        /*Invoked when the user's status is stood up*/
        public void Start()
        {
            PokerTableFeature playerTable = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");

            if(playerTable == null || playerTable.tableStateMachine == null)
            {
                Log.instance.Error("BustOutNotification.Start: table feature or table state machine has not been set up correctly.");
                return;
            }

            // SetupInternalConfig ignores a null config, keeping the earlier values.
            SetupInternalConfig(playerTable.table.config);
            playerTable.tableStateMachine.SubscribeToAllEvents(this);

            // No seat is reserved until a bust-out event arrives.
            reservedSeatNumber = -1;
        }

        private void OnDestroy()
        {
            // Stops a sale request still in flight so its callbacks do not run on a destroyed
            // object.
            customizedSaleFeatureRequest.Cancel();

            PokerTableFeature playerTable = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if(playerTable != null && playerTable.tableStateMachine != null)
            {
                playerTable.tableStateMachine.UnsubscribeFromAllEvents(this);
            }

            // onBuyPageCreated is static, so a handler left attached would keep this object
            // reachable and keep it being invoked after destroy.
            GetChipsButton.onBuyPageCreated -= OnBuyPagePopupCreated;
        }

        public void OnGameEvent(string command, CheckableDictionary data)
        {
            PokerTableFeature pokerTable = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");

            // Only these four table commands are handled; every other event name is ignored.
            switch(command)
            {
                case "PokerRefreshTable":
                    OnNewTable();
                    break;

                case "PokerOnUserStand":
                    OnUserStoodUp();
                    break;

                case "PokerOnUserSatOut":
                    if(pokerTable != null && pokerTable.table != null)
                    {
                        int userSeatNumber = pokerTable.table.userSeat;
                        OnUserSatOut(userSeatNumber);
                    }
                    break;

                case "PokerOnUserBustOut":
                    if(pokerTable != null && pokerTable.table != null)
                    {
                        // The seat comes from the table model rather than the event data.
                        int userSeatNumber = pokerTable.table.userSeat;
                        long stack = pokerTable.table.UserPlayer.tableStack;
                        OnUserBustOut(userSeatNumber, stack);
                    }
                    break;
            }
        }


        /*Invoked when we switch from one table to another*/
        private void OnNewTable()
        {
            PokerTableFeature pokerPlayerTable = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");

            if(pokerPlayerTable == null || pokerPlayerTable.table == null || pokerPlayerTable.table.config == null)
            {
                Log.instance.Error("BustOutNotification.OnNewTable: table config is not available");
                return;
            }

            SetupInternalConfig(pokerPlayerTable.table.config);
        }

        /*Invoked when the User stands up*/
        private void OnUserStoodUp()
        {
            PokerTableFeature pokerPlayerTable = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");

            // The out-of-chips stand-up counter is only recorded while a bust out is pending. The
            // seat field reads like "9-fast" or "6-normal", followed by the last buy-in amount.
            if(isSeatedAfterBustOut && pokerPlayerTable != null && pokerPlayerTable.table != null && pokerPlayerTable.table.config != null)
            {
                Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ZTrackTable,
                    pokerPlayerTable.table.config.bigBlind.ToString(),
                    ZTrackPlay,
                    ZTrackHoldem,
                    pokerPlayerTable.table.config.numberOfSeats.ToString() + "-" + (pokerPlayerTable.table.config.IsFastTable() ? "fast" : "normal"),
                    ZTrackHoldemOutOfChips,
                    ZTrackStoodUp,
                    pokerPlayerTable.lastBuyInAmount.ToString());
            }

            // Leaving the table ends any bust-out flow, so a later purchase acknowledgment will
            // not try to buy in.
            reservedSeatNumber = -1;
            isSeatedAfterBustOut = false;

        }

        /*Setup configuration*/
        private void SetupInternalConfig(TableConfiguration config)
        {
            // A null config leaves the previously cached limits in place.
            if(config != null)
            {
                this.minimumBuyIn = config.minimumBuyIn;
                this.maximumBuyIn = config.maximumBuyIn;
                this.gameType = config.gameType;
            }
        }

        /*Stands the user up when the buyin popup is dismissed without buying in*/
        private void OnBuyInPopupDismissed(Popup sender, PopupDismissedEventArgs args)
        {
            // Detaching first makes the handler run once per popup.
            sender.dismissed -= OnBuyInPopupDismissed;

            // A null result or the buy-in button keeps the user seated; any other way of closing
            // the popup stands them up.
            if(args == null || args.buttonClicked == BuyInPopup.DismissedByBuyIn)
            {
                return;
            }

            PokerTableFeature pokerTable = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");

            if(pokerTable != null)
            {
                pokerTable.StandUp();
            }
        }

        private void OnPurchasablePopupDismissed(Popup sender, PopupDismissedEventArgs args)
        {
            sender.dismissed -= OnPurchasablePopupDismissed;

            long chips = (CasinoApp.instance.user.userData as PokerUserData).totalChips;

            // The user stays seated only when the popup was not cancelled and the balance has
            // reached the minimum. Example with a minimum of 1000: cancel always stands up;
            // closing with 500 chips stands up; closing with 2000 chips stays seated.
            if(args == null || (args.buttonClicked != Popup.CancelButtonClicked && chips >= minimumBuyIn))
            {
                return;
            }

            PokerTableFeature pokerTable = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");

            if(pokerTable != null)
            {
                pokerTable.StandUp();
            }
        }

        private void OnBuyPagePopupCreated(Popup buyPagePopup)
        {
            if(buyPagePopup != null)
            {
                // Removing before adding prevents a double subscription if the same buy page is
                // reported more than once.
                buyPagePopup.dismissed -= OnPurchasablePopupDismissed;
                buyPagePopup.dismissed += OnPurchasablePopupDismissed;
            }
        }

        /*Invoked when the UserSatOut server command is receive*/
        private void OnUserSatOut(int seatNumber)
        {
            //UserSatOut server command can be called when user is busted out
            PokerTableFeature playerTable = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");

            if(playerTable == null || playerTable.table == null)
            {
                Log.instance.Error("BustOutNotification.OnUserSatOut: invalid table table model. seatNumber={0}", seatNumber);
                return;
            }

            //We need to show the buy in popup only if the player is out of chips
            PlayerData player = playerTable.table.GetPlayerBySeat(seatNumber);
            // A missing player or a positive stack means no chips were lost, so no popup is shown.
            if(player == null || player.tableStack > 0)
            {
                return;
            }

            //If Player's chips are below the minimum buyin of the table, we do not show a buy in popup
            if(player.bankroll < minimumBuyIn)
            {
                // With a bankroll below the minimum, nothing is shown here; the PokerOnUserBustOut
                // event drives the sale or buy-page flow instead.
                Log.instance.Channel(Channel, "OnUserSatOut: user bust out. Use bust out flow");
            }
            else
            {
                PopupFactory.instance.CreateBuyInPopup(seatNumber, OnBuyInPopupLoaded);
            }
        }

        private void OnBuyInPopupLoaded(GameObject popupGameObject)
        {
            // Only the root object is searched; if it has no Popup, no dismissal handling is
            // attached.
            Popup buyinPopup = popupGameObject.GetComponent<Popup>();

            if(buyinPopup == null)
            {
                return;
            }

            buyinPopup.dismissed += OnBuyInPopupDismissed;
        }

        /*Invoked when the User is out of chips - step1. We show the buy page or custom sale*/
        private void OnUserBustOut(int seatNumber, long chips)
        {
            // Records the seat and marks the bust out so that a later purchase can buy back into
            // this seat.
            this.reservedSeatNumber = seatNumber;
            isSeatedAfterBustOut = true;

            // Remove-then-add keeps a single subscription across repeated bust outs.
            PurchaseConfirmation.PurchaseConfirmationAcknowledged -= OnBustOutPurchaseCompleted;
            PurchaseConfirmation.PurchaseConfirmationAcknowledged += OnBustOutPurchaseCompleted;

            // Cancelling any earlier request ensures only the newest bust out continues the flow.
            customizedSaleFeatureRequest.Cancel();
            customizedSaleFeatureRequest = CasinoApp.instance.features.Request<CustomizedSaleFeature>(OnCustomizedSaleFeatureLoaded, OnCustomizedSaleFeatureFailed, false);
        }

        // ----- BO Sale START ------ //
        //BO Sale - Step 2
        private void OnCustomizedSaleFeatureLoaded(CustomizedSaleFeature saleFeature)
        {
            // The metadata is null when ZadeAdManager is unavailable, and it is passed on as is.
            Dictionary<string, object> metadata = SetupMetadata();
            saleFeature.RequestCustomSaleData(this, BustOutSaleType, OnBustOutSaleDataReceived, true, metadata);
        }

        private void OnCustomizedSaleFeatureFailed()
        {
            Log.instance.Error("BustOutNotification.OnCustomizedSaleFeatureLoaded: feature load failure!");
            RequestBuyPage();
        }

        //BO Sale - Step 3 - Bust Out Sale Data Received
        private void OnBustOutSaleDataReceived(string type, CustomSaleData data, bool success)
        {
            // A different sale type, a failed response or missing data all fall back to the buy
            // page.
            if(!type.Equals(BustOutSaleType) || success == false || data == null)
            {
                Log.instance.Channel(Channel, "No sale data available. Fallback to normal bust out flow.");
                RequestBuyPage();
                return;
            }

            RequestBustOutSalePopup(data.popupPrefabName);
        }

        //BO Sale - Step 4 Bust Out Sale Popup loaded
        private void RequestBustOutSalePopup(string customSalePopupName)
        {
            // The prefab to load is named by the sale data.
            PopupFactory.instance.CreatePopupWithLoadingOverlay(customSalePopupName, OnBustOutSalePopupLoaded, false);
        }

        //BO Sale - Step 5 - Setup Bust Out Sale popup
        private void OnBustOutSalePopupLoaded(GameObject popup)
        {
            if(popup == null)
            {
                Log.instance.Error("BustOutNotification.OnBustOutSalePopupLoaded: popup load failure!");
                return;
            }

            CustomSalePopup customSalePopup = popup.GetComponent<CustomSalePopup>();
            if(customSalePopup == null)
            {
                Log.instance.Error("BustOutNotification.OnBustOutSalePopupLoaded: invalid popup!");
                return;
            }

            //On dismiss stands up
            customSalePopup.dismissed -= OnPurchasablePopupDismissed;
            // Uses the same dismissal rule as the buy page: the user stands up on cancel or while
            // still below the minimum buy-in.
            customSalePopup.dismissed += OnPurchasablePopupDismissed;

            PokerTableFeature pokerTable = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if(pokerTable != null && pokerTable.table != null && pokerTable.table.config != null)
            {
                // The table's big blind is passed as a string to SetPopupCreator.
                customSalePopup.SetPopupCreator(pokerTable.table.config.bigBlind.ToString());
            }

            // Initialized with the same "BustOut" type used for the data request.
            customSalePopup.InitializeFromType(BustOutSaleType);
        }
        // ----- BO Sale END ------ //

        //Buy Page - Step 2
        private void RequestBuyPage()
        {
            GetChipsButton.onBuyPageCreated -= OnBuyPagePopupCreated;
            // When the buy page popup is created, OnBuyPagePopupCreated attaches the dismissal
            // rule to it.
            GetChipsButton.onBuyPageCreated += OnBuyPagePopupCreated;

            // Set on the static field before navigating so the buy page can read the table's
            // maximum buy-in.
            BuyPagePopup.bustOutFlowMaxBuyIn = maximumBuyIn;
            Dictionary<string, object> data = new Dictionary<string, object>();
            // Marks the buy page request as coming from the bust-out flow.
            data.Add("destinationRequestor", "bust_out");
            PokerRouter.instance.RequestDestination("BuyPage", new CheckableDictionary(data));
        }


        //Setting Metadata
        private Dictionary<string, object> SetupMetadata()
        {
            ZadeAdManager zadeAdManager = PokerApp.instance.features.GetCached<ZadeAdManager>("feature.UnifiedClient.ZadeAdManager");
            if(zadeAdManager == null)
            {
                Log.instance.Warning("BustOutNotification.SetupMetadata: Unable to get ZadeAdManager feature.");
                // Returning null lets the sale request proceed without ad metadata.
                return null;
            }

            bool hasW2EAd = zadeAdManager.CanShowRewardedAd();

            var metadata = new Dictionary<string, object>()
            {
                { HasW2EVideoKey, hasW2EAd }
            };

            return metadata;
        }

        //Prompts the user to buy back in after a purchase if they have enough chips.
        private void OnBustOutPurchaseCompleted()
        {
            // A one-shot handler; each bust out subscribes it again.
            PurchaseConfirmation.PurchaseConfirmationAcknowledged -= OnBustOutPurchaseCompleted;

            if(isSeatedAfterBustOut == false)
            {
                return;
            }
            // Clearing the flag makes any later acknowledgment in the same flow do nothing.
            isSeatedAfterBustOut = false;

            if(CasinoApp.instance.user == null || CasinoApp.instance.user.userData == null)
            {
                Log.instance.Error("BustOutNotification.OnBustOutPurchaseCompleted: invalid user data!");
                return;
            }

            PokerTableFeature playerTable = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if(playerTable == null)
            {
                Log.instance.Error("BustOutNotification.OnBustOutPurchaseCompleted: invalid table feature!");
                return;
            }

            var userData = CasinoApp.instance.user.userData as Wellezo.Poker.Auth.PokerUserData;
            var bankroll = userData.totalChips;
            // A purchase that still leaves the balance below the minimum buy-in stands the user up
            // instead of rebuying.
            if(bankroll < minimumBuyIn)
            {
                Log.instance.Channel(Channel, "OnBustOutPurchaseCompleted: not enough chips to buy in after purchase success.");
                playerTable.StandUp();
                return;
            }

            //Jump table auto buy in - 10x
            if(gameType == TableConfiguration.GameType.Jump)
            {
                // Jump tables go to the "jumpNow" destination instead of buying into the reserved
                // seat.
                PokerRouter.instance.RequestDestination("jumpNow", null);
            }
            else //normal table - full buy in
            {
                // Buys in for the smaller of bankroll and maximum. Example with a maximum of 2000:
                // a bankroll of 5000 buys in for 2000, while a bankroll of 1500 (at or above the
                // minimum) buys in for 1500.
                playerTable.BuyIn(this.reservedSeatNumber, Math.Min(bankroll, maximumBuyIn), ZTrackHoldemOutOfChips);
            }
        }
    }
}
