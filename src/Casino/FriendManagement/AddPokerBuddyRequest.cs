/*
 * Builds the add-buddy call, sending the network id as text under "sn" and the user id under
 * "uid".
 */
using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;

namespace Wellezo.Casino.FriendManagement
{
	public class AddPokerBuddyRequest : AjaxRequest
	{
		public AddPokerBuddyRequest (Snid snid, Uid uid) : base ("FriendList_AddPokerBuddyRequest")
		{
			AddParameter("sn", snid.ToString());
			AddParameter("uid", uid.uid);
		}
	}
}
