/*
 * Builds the friend list call with withPictureUrls set to false and withCachedPictureUrls set to
 * true. It takes no arguments, so every call sends the same parameters.
 */
using Wellezo.Casino.Network;
namespace Wellezo.Casino.FriendManagement
{
    public class GetFriendListRequest : AjaxRequest
    {
        public const string WITH_PICTURE_URLS = "withPictureUrls";
        public const string WITH_CACHED_PICTURE_URLS = "withCachedPictureUrls";

        public GetFriendListRequest() : base("FriendList_Get")
        {
            AddParameter(WITH_PICTURE_URLS, false);
            AddParameter(WITH_CACHED_PICTURE_URLS, true);
        }
    }
}
