/*
 * Ajax request fetching recently liked users; sent by RecentPlayerListFeature with no payload.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Social.Request
{
    public class GetRecentLikedListRequest : AjaxRequest
	{
		public GetRecentLikedListRequest() : base("UserProfile_GetRecentlyLiked") {}
	}
}
