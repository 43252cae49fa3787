/*
 * Builds the FriendList_RemovePokerBuddy ajax call, naming the buddy by Snid and Uid under to_sn
 * and to_uid.
 */
using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;

namespace Wellezo.Casino.FriendManagement
{
	public class RemovePokerBuddyRequest : AjaxRequest
	{
		public RemovePokerBuddyRequest (Snid buddySnid, Uid buddyUid) :base("FriendList_RemovePokerBuddy")
		{
			AddParameter("to_sn", buddySnid.ToString());
			AddParameter("to_uid", buddyUid.uid);
		}
	}
}
