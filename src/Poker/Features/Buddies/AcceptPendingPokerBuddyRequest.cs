/*
 * Builds the FriendList_AcceptPokerBuddyRequest request, which answers a pending buddy request;
 * accept carries the decision and the requester is identified by network id and user id.
 */
using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking;

namespace Wellezo.Poker.Features.Buddies
{
    public sealed class AcceptPendingPokerBuddyRequest : AjaxRequest
    {
        public AcceptPendingPokerBuddyRequest(Snid snid, Uid uid, bool accept)
            : base("FriendList_AcceptPokerBuddyRequest")
        {
            // The same call handles both accepting and declining; only this flag differs.
            AddParameter("accept", accept);
            AddParameter("from_sn", snid.snid);
            AddParameter("from_uid", uid.uid);
        }
    }
}
