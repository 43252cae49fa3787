/*
 * Owns the TableStateMachine for the table the user is at and is the entry point for the user's
 * table actions. SetUpTable creates the machine or resets the existing one, the table property
 * reads the model through it, and TearDownTable (also run on Dispose) notifies listeners and then
 * disposes it. Bet actions check that the user's seat holds the action, send a request through
 * SmartfoxConnectionManager, then mark the model and fire PokerOnBetActionTaken on the machine.
 * BuyIn checks the chip balance before sending a Sit request. Sitting and LeaveTable report ZTrack
 * counters labelled by ZTrackUtil, switching to FailedToMakeZTrackCall whenever a label cannot be
 * derived. Methods that use table without a null check need SetUpTable to have run first.
 */
using UnityEngine;
using System;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Poker;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;
using Wellezo.Poker.Smartfox;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Poker.Table.State;
using Wellezo.Poker.Player;
using Wellezo.Poker.StatTracking;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Model.Mtt;
using Wellezo.Casino.Utility.Notifications;
using Wellezo.Casino;

namespace Wellezo.Poker.Table
{
    [CasinoFeature(PokerTableFeature.Name)]
    public class PokerTableFeature : InstantFeature
    {
        public const string Name = "PokerTableFeature";
        /// <summary>
        /// NAME and FeatureKey carry the same string as Name.
        /// </summary>
        public const string NAME = Name;
        public const string FeatureKey = Name;
        
        #region Bet Action Keys
        /// <summary>
        /// BroadcastBetAction only checks these strings for being non-empty; the state machine
        /// event it fires is the same for all three.
        /// </summary>
        public const string CallOrCheckEvent = "callOrCheck";
        public const string RaiseEvent = "raise";
        public const string FoldEvent = "fold";
        #endregion
        
        /// <summary>
        /// PokerTableDisconnectManager reads this when table setup completes to decide whether to
        /// classify a reconnect; this class never sets it.
        /// </summary>
        public bool isCreatedByReconnect { get; set; }

        public TableStateMachine tableStateMachine { get; private set; }

		/// <summary>
		/// Set only in SendSitMessage, after a Sit request has been sent.
		/// </summary>
		public long lastBuyInAmount { get; private set; }

        public delegate void TableDisposedHandler(TableStateMachine tableStateMachine);
        /// <summary>
        /// Raised at the start of TearDownTable with the machine about to be disposed, which is
        /// null if no table was set up.
        /// </summary>
        public event TableDisposedHandler OnTableDisposed;

        public PokerTableFeature()
            : base()
        {
            tableStateMachine = null;
        }

        /// <summary>
        /// Logs a warning and returns null when no state machine exists, which is the case before
        /// SetUpTable and after TearDownTable.
        /// </summary>
        public PokerTableModel table
        {
            get
            {
                if (tableStateMachine != null)
                {
                    return tableStateMachine.table;
                }

                Singleton<Casino.Log>.instance.Warning("PokerTableFeature.table was null, returning null instance");
                return null;
            }
        }

        /// <summary>
        /// The first call builds the machine from tableData. Later calls keep the same instance,
        /// update its model and request TableSetupState, the state that PokerTableDisconnectManager
        /// watches for.
        /// </summary>
        public void SetUpTable(CheckableDictionary tableData)
        {
            if (tableStateMachine == null)
            {
                tableStateMachine = new TableStateMachine(tableData);
            }
            // Insure that the new state machine is in the proper state transition
            // indicating that we are waiting for the first showTable message.
            else
            {
                tableStateMachine.UpdateModel(tableData);
                tableStateMachine.RequestState(new TableSetupState(tableStateMachine, null));
            }
        }

        /// <summary>
        /// Listeners run before disposal, so they can still read the machine. A second call
        /// disposes nothing more but raises the event again, this time with null.
        /// </summary>
        public void TearDownTable()
        {
            if (OnTableDisposed != null)
            {
                OnTableDisposed(tableStateMachine);
            }

            if (tableStateMachine != null)
            {
                tableStateMachine.Dispose();
                tableStateMachine = null;
            }
        }

        /// <summary>
        /// Disposing the feature tears the table down before the base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            TearDownTable();
            base.Dispose(disposing);
        }

        public PlayerData GetPlayerDataAtSeat(int seatIndex)
        {
            return table != null ? table.GetPlayerBySeat(seatIndex) : null;
        }

        public PlayerData GetPlayerDataByChatId(int chatId)
        {
            return table != null ? table.GetPlayerByChatId(chatId) : null;
        }

        public PlayerData GetUserPlayerData()
        {
            return table != null ? table.UserPlayer : null;
        }

        /// <summary>
        /// Compares the seat against half the seat count using integer division, so with 9 seats,
        /// seats up to 4 are on the left. With no table the count is 0, so only seat 0 or lower
        /// counts as left.
        /// </summary>
        public bool IsSeatOnLeftSideOfTable(int uiSeatNumber)
        {
            int numberOfSeats = GetNumberOfSeats();
            return uiSeatNumber <= numberOfSeats / 2;
        }

        public int GetNumberOfSeats()
        {
            if (table != null && table.config != null)
            {
                return table.config.numberOfSeats;
            }

            return 0;
        }

        /// <summary>
        /// Reads table without a null check, so the table must already be set up. Fails with a
        /// logged error when the user has no player or when another seat has the action.
        /// </summary>
        protected bool VerifyUserHasAction()
        {
            if (table.UserPlayer == null)
            {
                Casino.Singleton<Casino.Log>.instance.Error("PokerTableFeature.VerifyUserHasAction: user is null!");
                return false;
            }
            if (table.UserPlayer.seatNumber != table.seatWithAction)
            {
                Casino.Singleton<Casino.Log>.instance.Error("PokerTableFeature.VerifyUserHasAction: user's seat is not seat with action.");
                return false;
            }

            return true;
        }

        public void CallOrCheck()
        {
			if (!VerifyUserHasAction())
			{
				return;
			}
			// The request goes out before the local broadcast, and nothing here waits for a server
			// reply.
			Casino.Singleton<SmartfoxConnectionManager>.instance.SendMessage(new Wellezo.Casino.Platform.SmartFox.Packets.Request.Call());
            BroadcastBetAction(PokerTableFeature.CallOrCheckEvent);
        }

        public void Fold()
        {
			if (!VerifyUserHasAction())
			{
				return;
			}
			Casino.Singleton<SmartfoxConnectionManager>.instance.SendMessage(new Wellezo.Casino.Platform.SmartFox.Packets.Request.Fold());
            BroadcastBetAction(PokerTableFeature.FoldEvent);
        }

        public void Raise(long amount)
        {
			if (!VerifyUserHasAction())
			{
				return;
			}
			// The amount is sent as given and is not checked here against the table's raise
			// limits.
			Casino.Singleton<SmartfoxConnectionManager>.instance.SendMessage(new Raise(amount));
            BroadcastBetAction(PokerTableFeature.RaiseEvent);
        }

        public bool BuyIn(int seatNumber, long amount)
        {
            return BuyIn(seatNumber, amount, null);
        }

        /// <summary>
        /// Passes only when the user data is poker user data and the amount is at most totalChips:
        /// with 1000 chips, 1000 is sent, while 1001 returns false and sends nothing. A true result
        /// means the chip check passed; SendSitMessage can still find no session and send no
        /// request.
        /// </summary>
        public bool BuyIn(int seatNumber, long amount, string ztrackFamily)
        {
            Casino.CasinoApp casinoApp = Casino.CasinoApp.instance;
            if (casinoApp.user != null && casinoApp.user.userData is Wellezo.Poker.Auth.PokerUserData)
            {
                Wellezo.Poker.Auth.PokerUserData userData = Casino.CasinoApp.instance.user.userData as Wellezo.Poker.Auth.PokerUserData;
                if (amount <= userData.totalChips)
                {
                    SendSitMessage(seatNumber, amount, ztrackFamily);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing when there is no active session.
        /// </summary>
        public void StandUp()
        {
			SmartfoxSession session = Casino.Singleton<SmartfoxConnectionManager>.instance.activeSession;
			if (session == null)
			{
				return;
			}

            StandUp req = new StandUp();
			Casino.Singleton<SmartfoxConnectionManager>.instance.SendMessage(req);
        }

        /// <summary>
        /// Marks that the user acted on this client before firing PokerOnBetActionTaken, so states
        /// handling the event can already see the flag.
        /// </summary>
        private void BroadcastBetAction(string betActionTaken)
        {
            if (string.IsNullOrEmpty(betActionTaken))
            {
                Casino.Singleton<Casino.Log>.instance.Error("PokerTableFeature: betActionTaken cannot be null or empty");
                return;
            }

            table.hasUserPerformedActionOnClient = true;

            tableStateMachine.FireEvent("PokerOnBetActionTaken", null);
        }

        /// <summary>
        /// Sends up to three tracking counters on leaving: a lost hand, a wait exit and an exit to
        /// the lobby. A missing game mode or table description switches every one of them to
        /// FailedToMakeZTrackCall.
        /// </summary>
        public void LeaveTable()
        {
            bool didEncounterErrors = false;
            string gameMode = ZTrackUtil.CurrentGameMode();
            string tableDescriptionValue = null;
            string tableDescriptionText = null;
            
            ZTrackTableDescription tableDescription = ZTrackUtil.CurrentTableDescription();
            if (gameMode == null)
            {
                didEncounterErrors = true;
            }
            if (tableDescription == null)
            {
                didEncounterErrors = true;
            }
            else
            {
                tableDescriptionValue = tableDescription.value;
                tableDescriptionText = tableDescription.description;
            }

            // Log loss if user was in current hand and hasn't won
            if (table.IsInHand(table.userSeat) && !(tableStateMachine.currentState is WinState))
            {
                // A hand left while the user is still in it and the machine is not in WinState is
                // counted as lost; the failure path reports the same fields.
                if (didEncounterErrors)
                {
                    ZTrackPhpWrapper.FailedToMakeZTrackCall("player", null, "hands", gameMode, tableDescriptionText, "lost", tableDescriptionValue, null);
                }
                else
                {
                    Casino.Singleton<ZTrackPhpWrapper>.instance.AppendCounter("player", null, "hands", gameMode, tableDescriptionText, "lost", tableDescriptionValue, null);
                }
            }

            // If the user never sat, the current time is used, so the elapsed time is zero.
            // Example: sitting down 90 seconds ago gives a TotalSeconds of about 90, which is sent
            // as its string.
            System.DateTime userSeatedDateTime = (table.hasUserSeated) ? table.userSeatedTime : System.DateTime.Now;
            System.TimeSpan difference = System.DateTime.Now.Subtract(userSeatedDateTime);

            // Never received cards
            if (!table.userWasDealtCards)
            {
                if (didEncounterErrors)
                {
                    // The failure path leaves out the waiting time that the success path sends.
                    ZTrackPhpWrapper.FailedToMakeZTrackCall("table", tableDescriptionValue, "wait", gameMode, tableDescriptionText, null, "exit", null);
                }
                else
                {
                    Casino.Singleton<ZTrackPhpWrapper>.instance.AppendCounter("table", tableDescriptionValue, "wait", gameMode, tableDescriptionText, null, "exit", difference.TotalSeconds.ToString());
                }
            }

			// The exit counter is sent on every leave; only the success path includes the
			// tournament state.
			if (didEncounterErrors)
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall("table", difference.TotalSeconds.ToString(), "exit_sub", gameMode, "exit_to_lobby", table.numPlayersAtTable.ToString(), "click", null);
			}
			else
			{
				Casino.Singleton<ZTrackPhpWrapper>.instance.AppendCounter("table", difference.TotalSeconds.ToString(), "exit_sub", gameMode, "exit_to_lobby", table.numPlayersAtTable.ToString(), "click", PokerTableModel.TournamentStateToZTrackString(table.tournamentState));
			}
        }

        /// <summary>
        /// Sends a tip for the user's seat, with the amount taken from the configured small blind;
        /// the table must already be set up.
        /// </summary>
        public void TipTheDealer()
        {
            long bigBlind = (long)(table.config.smallBlind * 1f);
            TipTheDealer req = new TipTheDealer();
            req.amount = bigBlind;
            req.seatNumber = table.userSeat;
			Casino.Singleton<SmartfoxConnectionManager>.instance.SendMessage(req);
        }

        private void SendSitMessage(int seatNumber, long amount)
        {
            SendSitMessage(seatNumber, amount, null);
        }

        /// <summary>
        /// Sends the Sit request only when a session exists, building it from the table config with
        /// the hand-strength meter and fast rolling reboot always off. Tracking is then reported
        /// once: the category comes from CurrentGameMode, the table id and description from
        /// CurrentTableDescription, and the value is the buy-in amount.
        /// </summary>
        private void SendSitMessage(int seatNumber, long amount, string ztrackFamily)
        {
            bool didEncounterErrors = false;
            string ztrackType = "table";
            string ztrackTableId = null;
            string ztrackSubevent = "play";
            string ztrackCategory = ZTrackUtil.CurrentGameMode();
            string ztrackDescription = null;
			string ztrackCampaignFamilyName = ztrackFamily;
			string ztrackResult = "success";
			string ztrackValue = null;

            // A null game mode, as in the lobby room, marks the report as failed but does not stop
            // the Sit request.
            if (ztrackCategory == null)
            {
                didEncounterErrors = true;
            }
            SmartfoxSession session = Casino.Singleton<SmartfoxConnectionManager>.instance.activeSession;
			if (session == null)
			{
                didEncounterErrors = true;
			}
			else
			{
	            Sit req = new Sit();
				req.autoRebuy = table.config.autoRebuy;
				req.autoTopOff = table.config.autoTopOff;
				req.handStrengthMeterOn = false;
				req.isFastRollingReboot = false;
				req.postToPlay = table.config.mustPostToPlay;
				req.rakeEnabled = table.config.rakeEnabled;
				req.seatNumber = seatNumber;
				req.buyInAmount = amount;
				Casino.Singleton<SmartfoxConnectionManager>.instance.SendMessage(req);

                lastBuyInAmount = req.buyInAmount;

				ztrackValue = req.buyInAmount.ToString();
                // The description is fetched after the request is sent, so a missing description
                // affects only the tracking call.
                ZTrackTableDescription tableDescription = ZTrackUtil.CurrentTableDescription();
				if (tableDescription == null)
				{
					didEncounterErrors = true;
				}
				else
				{
					ztrackTableId = tableDescription.value;
					ztrackDescription = tableDescription.description;
				}
			}

            // The failure call always leaves out the buy-in value.
            if (didEncounterErrors)
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(ztrackType, ztrackTableId, ztrackSubevent, ztrackCategory, ztrackDescription, ztrackCampaignFamilyName, ztrackResult, null);
            }
            else
            {
                Casino.Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ztrackType, ztrackTableId, ztrackSubevent, ztrackCategory, ztrackDescription, ztrackCampaignFamilyName, ztrackResult, ztrackValue);
            }
        }
    }
}
