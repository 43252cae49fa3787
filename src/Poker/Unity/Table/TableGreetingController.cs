using System.Collections;

using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;
using Wellezo.Poker.Features.Mtt;

namespace Wellezo.Poker.Unity.Table
{
    /// <summary>
    /// This script can give several types of notices to the user onscreen. It can tell them:
    /// -They are waiting to start playing MTT
    /// -They are in jump mode, waiting for hand to finish so they can switch tables
    /// -They are in jump mode, waiting to start playing at their new table
    /// -They invoked Play Now and played against friends but stakes were incorrect
    /// -They invoked Play Now and played against strangers, but stakes were incorrect
    /// They display these types of notices by listening for events on our new TableStateMachine,
    /// and also by checking for various pieces of state on the table.
    /// </summary>
    public class TableGreetingController : Wellezo.Casino.Unity.Behavior, Wellezo.Casino.StateMachine.IEventListener
    {

        private const string Channel = "TableGreetingController";

        public const string TablesBalancedKey = "mtt.seatingShuffled";
        public const string WaitForNextHandKey = "waitnexthand.message";
        public const string JumpGreetingKey = "jump.jumpingtables.message";
        public const string JumpWaitingKey = "jump.waitnexthand.message";
        public const string SitNGoWaitKey = "sitngo.buyinwaitnexthand.message";
        public const string ShootoutWaitKey = "shootout.waitnexthand.message";

        private const float TextDisplayDelay = 2f;

        [SerializeField] [RequireField] private WrongTableAlert alert;
        [SerializeField] [RequireField] private UILabel label;

        // Keep track of current state so that we don't try to update it more than once in quick succession.
        private State currentState;

        /// <summary>
        /// One value per message this controller can show. ShowNothing means the label is cleared
        /// and hidden.
        /// </summary>
        private enum State
        {
            ShowNothing,
            ShowIncorrect,
            ShowHoldem,
            ShowJump,
            ShowSitNGo,
            ShowShootout,
            ShowMTT
        }

        /// <summary>
        /// Subscribe to state machine when text is enabled.
        /// </summary>
        private void OnEnable()
        {
            Log.instance.Channel(Channel, "TableGreetingController.OnEnable subscribing to TableStateMachine events.");
            PokerTableFeature feature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (feature == null || feature.tableStateMachine == null)
            {
                Log.instance.Error("TableGreetingController encountered null TableStateMachine. TableGreeting will not function.");
                return;
            }

            // Listen for all events, and use the event name + current state of the table to gate display of the message.
            feature.tableStateMachine.SubscribeToAllEvents(this);

            // IMPORTANT: we need to update state on refresh the very first time this game object enables on the current table.
            // This is because the very first time the user goes to a table, they miss a lot of the relevant events coming in from the server about
            // the state of the table - but it does give us a very valuable "PokerRefreshTable" event which signals their table is set up to 
            // now display text properly.
            UpdateState(string.Empty);
        }

        /// <summary>
        /// Unsubscribe from state machine when text is disabled.
        /// </summary>
        private void OnDisable()
        {
            Log.instance.Channel(Channel, "TableGreetingController.OnDisable: unsubscribing from state machine events.");
            PokerTableFeature feature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (feature != null && feature.tableStateMachine != null)
            {
                feature.tableStateMachine.UnsubscribeFromAllEvents(this);
            }
        }

        /// <summary>
        /// When an event comes in from game, update state accordingly and display the right message.
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="data"></param>
        public void OnGameEvent(string eventName, CheckableDictionary data)
        {
            Log.instance.Channel(Channel, "TableGreetingController.OnGameEvent: eventName={0}", eventName);
            UpdateState(eventName);
        }

        /// <summary>
        /// Gate logic that shows the message or not, called whenever it thinks text can be displayed.
        /// </summary>
        private void UpdateState(string eventName)
        {
            PokerTableFeature feature = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if ((feature == null) || (feature.table == null))
            {
                return;
            }

            // GetState returns the first rule that matches, so the order of its checks decides
            // which message wins. ShowNothing is exempt from the guard below, so every event that
            // maps to it clears the label again and stops pending coroutines.
            State newState = GetState(eventName, feature);

            // Abort redisplay if leftover state was the same.
            if ((this.currentState == newState) && (newState != State.ShowNothing))
            {
                return;
            }

            // Remember what we're displaying.
            this.currentState = newState;

            // Display appropriate message.
            switch (this.currentState)
            {
                case State.ShowHoldem:
                    DisplayWaitForNextHand();
                    break;
                case State.ShowIncorrect:
                    DisplayWrongStakes(feature);
                    break;
                case State.ShowJump:
                    DisplayJumpGreeting(feature);
                    break;
                case State.ShowMTT:
                    DisplayMTTTablesBalanced(feature);
                    break;
                case State.ShowShootout:
                    DisplayShootoutWait();
                    break;
                case State.ShowSitNGo:
                    DisplaySitNGoWait(feature);
                    break;
                case State.ShowNothing:
                    ClearText();
                    break;
                default:
                    Log.instance.Error("TableStateController encountered unhandled state={0}. TableGreeting not displayed.", this.currentState);
                    ClearText();
                    break;
            }
        }

        /// <summary>
        /// Examine event name and state info to decide what state we currently need to be in.
        /// </summary>
        private State GetState(string eventName, PokerTableFeature feature)
        {
            // If the user is seated with hole cards, show nothing.
            if (feature.table.UserSeatedWithHoleCards() || feature.table.userWasDealtCards)
            {
                // This runs before any event-specific rule, so once the user holds or was dealt
                // cards, no greeting is shown whatever event arrived.
                return State.ShowNothing;
            }

            // If this is a refresh and the stakes are incorrect (invited/sent to a table at different stakes).
            if ((eventName == "PokerRefreshTable") && (feature.table.config.tableServerType == ServerInformation.ServerType.Holdem)
                && !StakesAreCorrect(feature))
            {
                // Only Holdem servers on a refresh reach the wrong-stakes message. Other server
                // types fall through to their own rules.
                return State.ShowIncorrect;
            }

            // If this is a refresh and the user is jumping in, they are sitting down but don't have cards yet.
            if ((eventName == "PokerRefreshTable") && (feature.table.config.gameType == TableConfiguration.GameType.Jump)
               && feature.table.isUserSeated 
               && StakesAreCorrect(feature)
               || (feature.table.config.gameType == TableConfiguration.GameType.Jump)
               && feature.table.isUserSeated 
               && !feature.table.UserSeatedWithHoleCards())
            {
                // Because && binds tighter than ||, this fires in two cases. The first is a
                // refresh at a seated Jump table with correct stakes. The second is any event
                // while the user is seated at a Jump table without hole cards.
                return State.ShowJump;
            }

            // The balanced event alone is enough, whatever the table type. A refresh on an MTT
            // server, or being seated without dealt cards in an MTT game, also qualifies.
            if ((eventName == "PokerOnSeatingArrangementsBalanced") 
                || ((eventName == "PokerRefreshTable")
                    && (feature.table.config.tableServerType == ServerInformation.ServerType.Mtt))
                || (feature.table.isUserSeated && !feature.table.userWasDealtCards && (feature.table.config.gameType == TableConfiguration.GameType.Mtt)))
            {
                return State.ShowMTT;
            }

            // Challenge games use the plain wait-for-next-hand text. They match on a refresh while
            // seated on a Holdem server, or whenever the user is seated and not yet dealt in.
            if (eventName == "PokerRefreshTable" && feature.table.config.tableServerType == ServerInformation.ServerType.Holdem && feature.table.isUserSeated && feature.table.config.gameType == TableConfiguration.GameType.Challenge || feature.table.isUserSeated && !feature.table.userWasDealtCards && feature.table.config.gameType == TableConfiguration.GameType.Challenge)
            {
                return State.ShowHoldem;
            }

            // Any refresh on a Shootout server shows this. Other events need the user seated, not
            // dealt in, and the tournament still in progress.
            if (eventName == "PokerRefreshTable" && feature.table.config.tableServerType == ServerInformation.ServerType.Shootout || (feature.table.config.tableServerType == ServerInformation.ServerType.Shootout) && feature.table.isUserSeated && !feature.table.userWasDealtCards && !TournamentIsInProgress(feature))
            {
                return State.ShowShootout;
            }

            // Same shape as the Shootout rule, for SitNGo servers.
            if (eventName == "PokerRefreshTable" && feature.table.config.tableServerType == ServerInformation.ServerType.SitNGo || (feature.table.config.tableServerType == ServerInformation.ServerType.SitNGo) && feature.table.isUserSeated && !feature.table.userWasDealtCards && !TournamentIsInProgress(feature))
            {
                return State.ShowSitNGo;
            }

            return State.ShowNothing;
        }

        /// <summary>
        /// Is the tournament over, e.g. user busted or won?
        /// </summary>
        /// <returns></returns>
        private bool TournamentIsInProgress(PokerTableFeature feature)
        {
            // Only tournament and competition-events tournament game types can end here, when no
            // seats are still in hand. Every other game type always counts as in progress.
            if ((feature.table.config.gameType == TableConfiguration.GameType.CompetitionEventsTournament && feature.table.seatsStillInHand.Count == 0) || (feature.table.config.gameType == TableConfiguration.GameType.Tournament && feature.table.seatsStillInHand.Count == 0))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Are stakes correct?
        /// </summary>
        private bool StakesAreCorrect(PokerTableFeature feature)
        {
            // Stakes count as correct when the small blind matches the request, or when
            // shouldBuyInOnJoin is set. Example: small blind 100 against a requested 50, with
            // shouldBuyInOnJoin false, is incorrect.
            bool stakesAreDifferent = (feature.table.config.smallBlind != feature.table.config.requestedSmallBlind);
            bool stakesAreCorrect = !(stakesAreDifferent && !feature.table.config.shouldBuyInOnJoin);
            return stakesAreCorrect;
        }

        /// <summary>
        /// Wait a specified amount of time to fire a callback.
        /// </summary>
        private IEnumerator WaitAndDisplay(float waitTime, System.Action callback)
        {
            // The callback runs only if nothing calls StopAllCoroutines during the wait. ClearText
            // and the MTT and Jump displays all do.
            yield return new WaitForSeconds(waitTime);
            if (callback != null)
            {
                callback();
            }
        }
        
        #region Displaying of various messages

        private void DisplayMTTTablesBalanced(PokerTableFeature feature)
        {
            MttFeature mttFeature = CasinoApp.instance.features.GetCached<MttFeature>("MttFeature");
            if (mttFeature == null)
            {
                Log.instance.Error("TableGreetingController.TablesBalanced encountered a null MTT feature. Unable to display popup.");
                ClearText();
                return;
            }
            
            float durationInSeconds = mttFeature.durationOfBalancedMessageInSeconds;
            
            DisplayMTTWait();
            // Stopping first keeps an earlier pending callback, such as a jump-waiting swap or a
            // clear, from overwriting this message. After the configured duration the text clears
            // itself.
            StopAllCoroutines();
            StartCoroutine(WaitAndDisplay(durationInSeconds, ClearText));
        }

        /// <summary>
        /// Show Jump greeting "moving players around"
        /// </summary>
        private void DisplayJumpGreeting(PokerTableFeature feature)
        {
            string jumpGreeting = JumpGreetingKey.ZLocalize();
            label.text = jumpGreeting;
            label.enabled = true;

            // After TextDisplayDelay (2 seconds) the greeting is replaced with the jump waiting
            // text.
            StopAllCoroutines();
            StartCoroutine(WaitAndDisplay(TextDisplayDelay, DisplayJumpWaiting));
        }

        private void DisplayJumpWaiting()
        {
            string waitingForNextHand = JumpWaitingKey.ZLocalize();
            label.text = waitingForNextHand;
            label.enabled = true;
        }

        /// <summary>
        /// Unlike the Jump and MTT messages, this does not stop coroutines, so a callback started
        /// earlier still runs.
        /// </summary>
        private void DisplayWaitForNextHand()
        {
            string waitingForNextHand = WaitForNextHandKey.ZLocalize();
            label.text = waitingForNextHand;
            label.enabled = true;
        }

        /// <summary>
        /// Show alert and "you invoked Play Now after being invited but stakes are..."
        /// </summary>
        private void DisplayWrongStakes(PokerTableFeature feature)
        {
            // Kick off the alert if required.
            if (feature.table.config.smallBlind > feature.table.config.requestedSmallBlind)
            {
                // The popup appears only when the table's small blind is higher than requested.
                // Lower stakes get the label text alone.
                alert.CreateWrongStakesBuyInPopup(feature.table.config.smallBlind, feature.table.config.bigBlind, feature.table.config.requestedSmallBlind, feature.table.config.requestedBigBlind);
            }

            // Draw stake message text.
            string incorrectStakesMessage = alert.GetSentToWrongTableMessage(feature.table.config.smallBlind, feature.table.config.bigBlind, feature.table.config.requestedSmallBlind,feature.table.config.requestedBigBlind);
            label.text = incorrectStakesMessage;
            label.enabled = true;
        }

        private void DisplaySitNGoWait(PokerTableFeature feature)
        {
            // The localized text is used as a format string, with the short-currency minimum
            // buy-in as {0}.
            string friendlyStake = StringFormatUtility.FormatLongForShortCurrency(feature.table.config.minimumBuyIn, true);
            string messageToFormat = SitNGoWaitKey.ZLocalize();
            string message = string.Format(messageToFormat, friendlyStake);
            label.text = message;
            label.enabled = true;
        }
        
        /// <summary>
        /// Waiting for more players
        /// </summary>
        private void DisplayShootoutWait()
        {
            string message = ShootoutWaitKey.ZLocalize();
            label.text = message;
            label.enabled = true;
        }

        private void DisplayMTTWait()
        {
            string message = TablesBalancedKey.ZLocalize();
            label.text = message;
            label.enabled = true;
        }

        #endregion

        /// <summary>
        /// Stop displaying text.
        /// </summary>
        private void ClearText()
        {
            // To be safe, stop all coroutines so a pending 'ClearText' invoke doesn't nuke a future text message.
            StopAllCoroutines();

            this.label.text = string.Empty;
            this.label.enabled = false;
        }

    }
}
