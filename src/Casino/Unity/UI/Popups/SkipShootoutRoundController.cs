/*
 * A single-use state machine around one skip request. SetReady registers two response handlers on
 * the session, and SkipToRound sends the buy request and moves to SKIPPING. The first matching
 * answer calls Finish, which unregisters both handlers and sets the final state. Every state
 * change after construction raises StateChanged, and listeners read state to learn the outcome.
 * After SKIP_SUCCESS or SKIP_FAIL, SkipToRound is refused, so another skip needs SetReady first.
 */
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Smartfox;
using BuyRoundSkipping = Wellezo.Casino.Platform.SmartFox.Packets.Request.BuyRoundSkipping;

namespace Wellezo.Casino.Unity.UI.Popups
{
    /// <summary>
    /// Buys the player's way past shootout rounds with gold: asks the server to move the player
    /// to a later round and reports through StateChanged whether it did (the player's shootout
    /// state shows that round) or not (too expensive, or no session).
    /// </summary>
    public class SkipShootoutRoundController
    {
        public enum SkipRoundState
        {
            NOT_READY,
            READY,
            SKIPPING,
            SKIP_SUCCESS,
            SKIP_FAIL
        }

        public delegate void StateChangedHandler();

        public event StateChangedHandler StateChanged;

        private readonly SmartfoxSession session;
        /// <summary>
        /// roundToSkipTo and shootoutId remember the pending request so answers can be matched to
        /// it. A user state for another shootout is ignored, and success means reaching at least
        /// this round.
        /// </summary>
        private int roundToSkipTo;
        private int shootoutId;

        public SkipShootoutRoundController(SmartfoxSession session)
        {
            this.session = session;
            // The constructor sets state directly instead of through SetState, so no StateChanged
            // is raised for NOT_READY.
            state = SkipRoundState.NOT_READY;
        }

        public SkipRoundState state { get; private set; }

        /// <summary>
        /// Listens for the server's answers; without a session the skip fails at once.
        /// </summary>
        public void SetReady()
        {
            if (session == null)
            {
                Singleton<Log>.instance.Error("SkipShootoutRoundController.SetReady: no game server session");
                SetState(SkipRoundState.SKIP_FAIL);
                return;
            }
            // The handlers are added before READY is set. A listener that reacts to READY can
            // therefore call SkipToRound straight away, and the answers will be heard.
            session.AddResponseHandler(ShootoutUserState.Command, OnShootoutUserState);
            session.AddResponseHandler(BuyRoundSkippingTooExpensive.Command, OnTooExpensive);
            SetState(SkipRoundState.READY);
        }

        public void SkipToRound(int round, int shootoutId)
        {
            // Outside READY (not yet ready, already skipping, or finished) the call is dropped
            // with a warning, and no request is sent.
            if (state != SkipRoundState.READY)
            {
                Singleton<Log>.instance.Warning("SkipShootoutRoundController.SkipToRound called in state={0}", state);
                return;
            }
            roundToSkipTo = round;
            this.shootoutId = shootoutId;

            BuyRoundSkipping request = new BuyRoundSkipping();
            request.shootoutId = shootoutId;
            request.round = round;
            // SKIPPING is set before the send, so a reply handled during or right after
            // SendMessage already passes the state check in the handlers.
            SetState(SkipRoundState.SKIPPING);
            session.SendMessage(request);
        }

        private void OnShootoutUserState(string commandName, ISmartFoxPacket packet)
        {
            ShootoutUserState userState = packet as ShootoutUserState;
            // A user state that doesn't match (wrong packet type, wrong state or another shootout)
            // returns early and leaves both handlers registered, still waiting for the right
            // answer.
            if (userState == null || state != SkipRoundState.SKIPPING || userState.shootoutId != shootoutId)
            {
                return;
            }
            // The outcome is judged from the round the server reports. After asking for round 5, a
            // currentRound of 5 or 6 is SKIP_SUCCESS and a currentRound of 3 is SKIP_FAIL.
            Finish(userState.currentRound >= roundToSkipTo ? SkipRoundState.SKIP_SUCCESS : SkipRoundState.SKIP_FAIL);
        }

        private void OnTooExpensive(string commandName, ISmartFoxPacket packet)
        {
            BuyRoundSkippingTooExpensive tooExpensive = packet as BuyRoundSkippingTooExpensive;
            // This answer carries no shootout id, so any too-expensive answer that arrives while
            // SKIPPING ends the skip.
            if (tooExpensive == null || state != SkipRoundState.SKIPPING)
            {
                return;
            }
            Singleton<Log>.instance.Channel("Shootout", "Skipping to round={0} costs price={1}, gold={2}", roundToSkipTo, tooExpensive.price, tooExpensive.availableGold);
            Finish(SkipRoundState.SKIP_FAIL);
        }

        private void Finish(SkipRoundState result)
        {
            // Both handlers are removed before the final state is raised. A later packet therefore
            // cannot change the outcome, and a listener may call SetReady again from inside
            // StateChanged.
            session.RemoveResponseHandler(ShootoutUserState.Command, OnShootoutUserState);
            session.RemoveResponseHandler(BuyRoundSkippingTooExpensive.Command, OnTooExpensive);
            SetState(result);
        }

        private void SetState(SkipRoundState newState)
        {
            state = newState;
            if (StateChanged != null)
            {
                StateChanged();
            }
        }
    }
}
