/*
 * Builds the Profile_GetAvatarList request; by default it sends the LargeResolution value as its
 * resolution parameter.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking;

namespace Wellezo.Poker.Features.Avatar
{
    public class GetAvatarListRequest : AjaxRequest
    {
        private const int LargeResolution = 3;

        /// <summary>
        /// Call upon Profile_GetAvatarList
        /// </summary>
        public GetAvatarListRequest() : this(LargeResolution)
        {

        }

        /// <summary>
        /// Call upon Profile_GetAvatarList
        /// </summary>
        /// The value is sent as the "resolution" parameter of the call.
        public GetAvatarListRequest(int itemId) : base("Profile_GetAvatarList")
        {
            AddParameter("resolution", itemId);
        }
    }
}
