/*
 * Ajax request fetching recently played users; sent by RecentPlayerListFeature with no payload.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Social.Request
{
    public class GetRecentPlayedListRequest : AjaxRequest
	{
		public GetRecentPlayedListRequest() : base("UserProfile_GetRecentlyPlayed") {}
	}
}
