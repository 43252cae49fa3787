/*
 * Builds the FriendList_UnblockPokerPlayer ajax call, naming the player by Snid and Uid under sn
 * and uid.
 */
using UnityEngine;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;

namespace Wellezo.Casino.FriendManagement
{
	public class UnblockPokerPlayerRequest : AjaxRequest
	{
		public UnblockPokerPlayerRequest (Snid snid, Uid uid) : base("FriendList_UnblockPokerPlayer")
		{
			AddParameter("sn", snid.ToString() );
			AddParameter("uid", uid.uid );
		}
	}
}
