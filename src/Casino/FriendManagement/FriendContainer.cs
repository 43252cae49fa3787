/*
 * Gathers one friend's base, poker and presence data under its zid. IsOnline reads the presence
 * data and returns false while there is none.
 */
using Wellezo.Casino.Auth;
using Wellezo.Casino.Zoom;

namespace Wellezo.Casino.FriendManagement
{
	public class FriendContainer
	{
		public readonly ZLiveId zid;
		public BaseFriendListData baseFriendData;
		public PokerFriendListData pokerFriendData;
		public ZoomDataTransferObject zoomFriendData;
		
		public FriendContainer(ZLiveId zid)
		{
			this.zid = zid;
		}
		
		public bool IsOnline()
		{
			if (zoomFriendData == null) {
				return false;
			}
			return zoomFriendData.isOnline;
		}
	}
}
