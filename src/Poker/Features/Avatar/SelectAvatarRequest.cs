/*
 * Builds the Profile_SelectAvatar request, which sends the chosen avatar's id as avatarId.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.Avatar
{
    public class SelectAvatarRequest : AjaxRequest
    {
        public SelectAvatarRequest(int avatarId) : base("Profile_SelectAvatar")
        {
            AddParameter("avatarId", avatarId);
        }
    }
}
