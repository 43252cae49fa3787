/*
 * Builds the block-player call, with the network id as text under "sn" and the user id under
 * "uid".
 */
using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;

namespace Wellezo.Casino.FriendManagement
{
	public class BlockPokerPlayerRequest : AjaxRequest
	{
		public BlockPokerPlayerRequest (Snid snid, Uid uid) : base ("FriendList_BlockPokerPlayer")
		{
			AddParameter("sn", snid.ToString());
			AddParameter("uid", uid.uid);
		}
	}
}
