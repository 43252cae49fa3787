/*
 * Tracks one party invite pushed by the game server and hands it to the UI through events. Init
 * registers three packet handlers on the active SmartFox session and moves them to each new
 * session the connection manager reports, so packets keep arriving after a reconnect; Dispose
 * undoes both steps. OnPartyInvite replaces whatever invite was held and resets the answer flags.
 * It raises the invite at once only if SetReadyToHandlePartyInvites(true) came earlier; otherwise
 * that later call raises it. Replies and party-dead packets change the flags or clear the invite
 * only when their id matches the current one, but their events fire for any id.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Smartfox;

namespace Wellezo.Poker.Features.FriendPresence
{
    /// <summary>
    /// Party invites: friends at the player's table ask them to move together to a new table. The
    /// game server sends the invite, the other members' answers and the end of the party; the
    /// player's answer goes back through OnAcceptPartyInvite. Only one invite is followed at a
    /// time. Until the banner is ready (SetReadyToHandlePartyInvites) the last invite is held and
    /// handed over once it is.
    /// </summary>
    [CasinoFeature(Name)]
    public class LiveJoinPartyFeature : InstantFeature
    {
        public const string Name = "LiveJoinPartyFeature";
        public const string Channel = "LiveJoinParty";

        /// <summary>
        /// DeliverInvite fills these parameters from the held PartyInvite, and zids comes as a new
        /// list, so listeners can change it without touching the held invite.
        /// </summary>
        public delegate void PartyInviteReceivedHandler(IList<string> zids, long smallBlind, string speed, int maximumPlayers, string id);
        public delegate void PartyInviteReplyReceivedHandler(string fromZid, string id, bool accepted);
        public delegate void PartyDeadReceivedHandler(string id);
        public delegate void NotifyClearCurrentInviteHandler();

        public event PartyInviteReceivedHandler PartyInviteReceived;
        public event PartyInviteReplyReceivedHandler PartyInviteReplyReceived;
        public event PartyDeadReceivedHandler PartyDeadReceived;
        public event NotifyClearCurrentInviteHandler NotifyClearCurrentInvite;

        /// <summary>
        /// While this is false, incoming invites are stored in currentInvite but not raised.
        /// </summary>
        private bool isReadyToHandleInvites;
        private PartyInvite currentInvite;
        /// <summary>
        /// True once PartyInviteReceived has been raised for currentInvite; it keeps
        /// SetReadyToHandlePartyInvites from raising the same invite twice, for example when ready
        /// goes to false and then back to true.
        /// </summary>
        private bool isCurrentInviteDelivered;
        /// <summary>
        /// This and hasOtherAccepted go back to false on every new invite and on every clear, so
        /// they only ever describe the current invite.
        /// </summary>
        private bool hasReceivedResponse;
        private bool hasOtherAccepted;

        protected override void Init()
        {
            // The active session can be null before the first connect; AddResponseHandlers then
            // does nothing, and OnNewActiveSession adds the handlers once a session appears.
            SmartfoxConnectionManager.instance.newActiveSession += OnNewActiveSession;
            AddResponseHandlers(SmartfoxConnectionManager.instance.activeSession);
            base.Init();
        }

        protected override void Dispose(bool disposing)
        {
            SmartfoxConnectionManager.instance.newActiveSession -= OnNewActiveSession;
            RemoveResponseHandlers(SmartfoxConnectionManager.instance.activeSession);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Whether another member has answered the current invite.
        /// </summary>
        public bool HasReceivedResponse()
        {
            return hasReceivedResponse;
        }

        /// <summary>
        /// Whether the last answer received for the current invite was a yes.
        /// </summary>
        public bool HasOtherAccepted()
        {
            return hasOtherAccepted;
        }

        public void SetReadyToHandlePartyInvites(bool isReady)
        {
            isReadyToHandleInvites = isReady;
            // Example: an invite arrives while not ready and is held undelivered; a call with true
            // raises it; later calls with false and then true raise nothing, because it is already
            // marked delivered.
            if (isReady && currentInvite != null && !isCurrentInviteDelivered)
            {
                DeliverInvite();
            }
        }

        /// <summary>
        /// Sends the player's answer; a no also ends the invite for the player.
        /// </summary>
        public void OnAcceptPartyInvite(string inviteId, bool accepted)
        {
            // Answers for an invite that was cleared, or replaced by a newer one, are dropped
            // without anything being sent.
            if (currentInvite == null || currentInvite.id != inviteId)
            {
                Log.instance.Warning("LiveJoinPartyFeature: answer for invite id={0} which is not the current one", inviteId);
                return;
            }

            SmartfoxConnectionManager.instance.SendMessage(new PartyInviteReply(inviteId, accepted));
            // A yes keeps the invite, so later replies from other members and the final party-dead
            // packet still match it.
            if (!accepted)
            {
                ClearCurrentInvite();
            }
        }

        private void OnPartyInvite(string commandName, ISmartFoxPacket packet)
        {
            PartyInvite invite = packet as PartyInvite;
            if (invite == null)
            {
                return;
            }

            // A new invite always replaces the current one, even an unanswered one, and
            // NotifyClearCurrentInvite is not raised for the one it replaces.
            currentInvite = invite;
            isCurrentInviteDelivered = false;
            hasReceivedResponse = false;
            hasOtherAccepted = false;
            Log.instance.Channel(Channel, "Party invite id={0} from {1} players", invite.id, invite.zids.Count);

            if (isReadyToHandleInvites)
            {
                DeliverInvite();
            }
        }

        private void OnPartyInviteReply(string commandName, ISmartFoxPacket packet)
        {
            PartyInviteAnswer reply = packet as PartyInviteAnswer;
            if (reply == null)
            {
                return;
            }

            // Replies for other ids still reach listeners but leave the answer flags alone.
            if (currentInvite != null && currentInvite.id == reply.id)
            {
                hasReceivedResponse = true;
                hasOtherAccepted = reply.accepted;
            }

            if (PartyInviteReplyReceived != null)
            {
                PartyInviteReplyReceived(reply.fromZid, reply.id, reply.accepted);
            }
        }

        private void OnPartyDead(string commandName, ISmartFoxPacket packet)
        {
            PartyDead dead = packet as PartyDead;
            if (dead == null)
            {
                return;
            }

            // Listeners hear that the party ended before the invite is cleared, so
            // NotifyClearCurrentInvite, when it fires, comes after PartyDeadReceived.
            if (PartyDeadReceived != null)
            {
                PartyDeadReceived(dead.id);
            }

            if (currentInvite != null && currentInvite.id == dead.id)
            {
                ClearCurrentInvite();
            }
        }

        private void DeliverInvite()
        {
            // The invite is marked delivered even when nobody listens, so a subscriber added later
            // will not get it through SetReadyToHandlePartyInvites.
            isCurrentInviteDelivered = true;
            if (PartyInviteReceived != null)
            {
                PartyInviteReceived(new List<string>(currentInvite.zids), currentInvite.smallBlind, currentInvite.speed,
                    currentInvite.maximumPlayers, currentInvite.id);
            }
        }

        private void ClearCurrentInvite()
        {
            // Used for both a declined invite and a dead party; afterwards any answer to the old
            // id is rejected by OnAcceptPartyInvite.
            currentInvite = null;
            isCurrentInviteDelivered = false;
            hasReceivedResponse = false;
            hasOtherAccepted = false;
            if (NotifyClearCurrentInvite != null)
            {
                NotifyClearCurrentInvite();
            }
        }

        private void AddResponseHandlers(SmartfoxSession session)
        {
            if (session == null)
            {
                return;
            }

            // Removes first, so calling this again for the same session does not add the handlers
            // a second time.
            RemoveResponseHandlers(session);
            session.AddResponseHandler(PartyInvite.Command, OnPartyInvite);
            session.AddResponseHandler(PartyInviteAnswer.Command, OnPartyInviteReply);
            session.AddResponseHandler(PartyDead.Command, OnPartyDead);
        }

        private void RemoveResponseHandlers(SmartfoxSession session)
        {
            if (session == null)
            {
                return;
            }

            session.RemoveResponseHandler(PartyInvite.Command, OnPartyInvite);
            session.RemoveResponseHandler(PartyInviteAnswer.Command, OnPartyInviteReply);
            session.RemoveResponseHandler(PartyDead.Command, OnPartyDead);
        }

        private void OnNewActiveSession(SmartfoxSession oldSession, SmartfoxSession newSession)
        {
            // Either session may be null; both helpers return early on null.
            RemoveResponseHandlers(oldSession);
            AddResponseHandlers(newSession);
        }
    }
}
