/*
 * Ajax request whose base constructor takes the server method name "UserProfile_GetNewLiked".
 */
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Social.Request
{
    public class GetNewLikedRequest : AjaxRequest
	{
		public GetNewLikedRequest() : base("UserProfile_GetNewLiked") {}
	}
}
