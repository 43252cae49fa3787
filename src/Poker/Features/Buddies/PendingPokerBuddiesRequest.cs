/*
 * Fixes the AjaxRequest endpoint name used to fetch pending poker buddy requests.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.Buddies {
  public class PendingPokerBuddiesRequest : AjaxRequest {
    public PendingPokerBuddiesRequest() : base("FriendList_GetPokerBuddyRequests") {
    }
  }
}
