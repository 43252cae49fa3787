/*
 * Handles a tap on one avatar tile: it sends a tracking report for the click, sends a
 * SelectAvatarRequest, and on success copies the chosen picture into the user's data, asks the
 * avatars list feature for fresh data and closes the popup. pendingRequest is the only state;
 * while it is set, further taps are ignored, and both the success and the failure paths clear it.
 */
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Features.Avatar;
using Wellezo.Poker.UI.Popups;

namespace Wellezo.Poker.UI.Avatar
{
    /// <summary>
    /// One tile of the avatar picker: tapping it (the button calls OnSelected) makes its avatar the
    /// player's picture on the server and on the player's data, reloads the avatar list so it
    /// knows the new choice, and closes the picker.
    /// </summary>
    public class AvatarSelector : Behavior
    {
        public AvatarBase avatar;

        public AvatarSelectionPopup avatarPopup;

        /// <summary>
        /// Non-null while a request is waiting for the server; OnDestroy disposes it.
        /// </summary>
        private SelectAvatarRequest pendingRequest;

        private void OnDestroy()
        {
            if (pendingRequest != null)
            {
                pendingRequest.Dispose();
                pendingRequest = null;
            }
        }

        public void OnSelected()
        {
            // A tile with no avatar does nothing, and a second tap before the server answers is
            // ignored.
            if (avatar == null || pendingRequest != null)
            {
                return;
            }

            new ZTrackReport()
                .Counter("social")
                .Kingdom("avatar")
                .Phylum(avatarPopup == null ? null : avatarPopup.zTrackPhylum)
                .Family(avatar.avatarId)
                .Genus(ZTrackConst.Genus.click)
                .Report();

            pendingRequest = new SelectAvatarRequest(avatar.avatarId);
            // Success requires a successful response with data; otherwise the lambda clears
            // pendingRequest, so the tile can be tapped again, and logs the response code.
            pendingRequest.Send(AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty, OnAvatarSelected, response =>
            {
                pendingRequest = null;
                Log.instance.Warning("AvatarSelector could not select avatar={0}, code={1}", avatar.avatarId, response.code);
            });
        }

        private void OnAvatarSelected(AjaxResponse response)
        {
            pendingRequest = null;

            User user = CasinoApp.instance.user;
            WellezoAvatar wellezoAvatar = avatar as WellezoAvatar;
            // Uses the full big-image url when the avatar is a WellezoAvatar and imageBig
            // otherwise; an empty result leaves picBig unchanged.
            string picture = wellezoAvatar != null ? wellezoAvatar.GetBigImageFullUrl() : avatar.imageBig;
            if (user != null && user.userData != null && !string.IsNullOrEmpty(picture))
            {
                user.userData.picBig = picture;
            }

            CasinoApp.instance.features.Request<AvatarsListFeature>(true);

            if (avatarPopup != null)
            {
                avatarPopup.OnClose();
            }
        }
    }
}
