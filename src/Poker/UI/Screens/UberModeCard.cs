/*
 * A lobby card for Uber mode whose visibility follows a model refresh. Each enable hides the card
 * and starts a refresh. When the result arrives, the card is shown or hidden, listeners are
 * notified, and a view is reported with the player's chip total if the card is visible. Disabling
 * or destroying the card cancels any pending refresh. Clicks are reported the same way, joins go
 * through the Uber controller, and the table selector popup is tagged with "uber" as its
 * requester.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.UI.Popups;
using Wellezo.Poker.UI.Uber;

namespace Wellezo.Poker.UI.Screens
{
	public sealed class UberModeCard : HoldemCard
	{

        [SerializeField]
        [RequireField]
        UberModel model;

        [RequireField]
		[SerializeField]
		UberController controller;

        [SerializeField]
        [RequireField]
        GameObject cardGameObject;

        /// <summary>
        /// Starts as an empty cancelable, so OnDisable and OnDestroy can call Cancel before any
        /// refresh has begun.
        /// </summary>
        ICancelable modelRequest = EmptyCancelable.Instance;

    #region Setup

		protected override void Awake ()
        {
            base.Awake();

			this.cardName = "UberMode";

        }

        void OnEnable()
        {
            // The card stays hidden until the refresh answers.
            isVisible = false;
            cardGameObject.SetActive(false);

            this.modelRequest =
                this.model.Refresh (
                    (model) =>
                    {
                        var isUberModeVisibleForUser = model.uberModeAvailable;

                        cardGameObject.SetActive(isUberModeVisibleForUser);
                        NotifyVisibilityChanged(isUberModeVisibleForUser);

                        if(isUberModeVisibleForUser)
                        {
                            new ZTrackReport()
                                .Counter("Uber")
                                .Kingdom("lobby_card")
                                .Genus("view")
                                .MilestoneStrict(Wallet())
                                .Report();
                        }
                    }
                );
        }

        void OnDisable()
        {
            // Cancels the refresh so its callback does not change a card that is no longer
            // enabled.
            this.modelRequest.Cancel();
        }

        protected override void OnDestroy ()
        {
            base.OnDestroy();

            this.modelRequest.Cancel();

        }

		#endregion

		#region Event Handlers

        protected override void ExecutePlayAction ()
        {
            base.ExecutePlayAction();

            new ZTrackReport()
                    .Counter("Uber")
                    .Kingdom("lobby_card")
                    .Genus("click")
                    .MilestoneStrict(Wallet())
                    .Report();
        }

		#endregion

        /// <summary>
        /// Returns the chip total as a string, or null when there is no user or the user data is
        /// not PokerUserData.
        /// </summary>
        private string Wallet()
        {
            User user = CasinoApp.instance.user;
            PokerUserData userData =
                (user == null)
                    ? null : user.userData as PokerUserData;
            string wallet =
                (userData == null)
                    ? null : userData.totalChips.ToString();

            return wallet;
        }

        /// <summary>
        /// Routes the join to the Uber controller without buying in at the maximum.
        /// </summary>
        protected override void JoinRoom(PokerSession session, int maxPlayers, long smallBlind, long bigBlind, string speed)
        {
            controller.JoinRoom (
                maxPlayers,
                smallBlind,
                bigBlind,
                speed,
                buyInAtMax: false
            );
        }

        /// <summary>
        /// Same join as JoinRoom, but buys in at the maximum.
        /// </summary>
        protected override void JoinRoomAndBuyInAtMax(PokerSession session, int maxPlayers, long smallBlind, long bigBlind, string speed)
        {
            controller.JoinRoom (
                maxPlayers,
                smallBlind,
                bigBlind,
                speed,
                buyInAtMax: true 
            );
        }

        protected override void HandleEditPopupCreated(GameObject gameObject)
        {
            HoldemTableSelectorPopup holdemTableSelectorPopup = gameObject.GetComponent<HoldemTableSelectorPopup>();
            if (holdemTableSelectorPopup != null)
            {
                holdemTableSelectorPopup.requester = "uber";
            }
        }
	}
}
