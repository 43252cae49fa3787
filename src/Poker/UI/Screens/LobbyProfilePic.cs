/*
 * Shows the signed-in user's profile picture in the lobby and opens their own profile when
 * pressed. Start hides the texture, then loads the picture URL from user data or, when that URL is
 * null, switches on an avatars-list lever and requests that feature to get the selected avatar's
 * URL. Later "picture" changes on the user data reload the image. Loads go through AssetManager
 * with this GameObject as owner, and OnDestroy cancels feature requests, removes those load
 * handlers and unsubscribes from user data.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.Avatar;
using Wellezo.Poker.Unity.Profile;

namespace Wellezo.Poker.UI.Screens
{
    public class LobbyProfilePic : Behavior
    {
        public UITexture profilePic;

        private string profilePicUrl;        
        private ICancelable avatarListFeatureRequest = EmptyCancelable.Instance;
        private ICancelable userProfileFeatureRequest = EmptyCancelable.Instance;
        private PokerUserData pokerUserData;

        public void Start()
        {
            // The widget stays hidden until AssetLoadCallback runs or LoadProfilePic takes its
            // empty-URL branch. If there is no user or user data, it stays hidden.
            profilePic.enabled = false;
            if (CasinoApp.instance.user != null && CasinoApp.instance.user.userData != null)
            {
                pokerUserData = CasinoApp.instance.user.userData as PokerUserData;

                pokerUserData.StringInfoChanged += OnProfilePicChanged;
                profilePicUrl = pokerUserData.picture;

                // Only null takes the avatar path. An empty string goes to LoadProfilePic, which
                // logs a warning and shows the widget with its current texture.
                if (profilePicUrl != null)
                {
                    LoadProfilePic();
                }
                else
                {
                    CasinoApp.instance.levers.Set("AvatarsListFeature", true);
                    avatarListFeatureRequest = CasinoApp.instance.features.Request<AvatarsListFeature>(RetrievedAvatarFeature, true);
                }
            }
        }

        public void OnDestroy()
        {
            avatarListFeatureRequest.Cancel();
            userProfileFeatureRequest.Cancel();

            if (BehaviorSingleton<AssetManager>.IsInstanceValid())
            {
                BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(gameObject);
            }

            // If Start found no user data, no handler was added, so there is nothing to remove.
            if (pokerUserData == null) { return; }

            if (CasinoApp.instance.user != null && CasinoApp.instance.user.userData != null)
            {
                pokerUserData.StringInfoChanged -= OnProfilePicChanged;
            }
        }

        private void LoadProfilePic()
        {
            if (!string.IsNullOrEmpty(profilePicUrl))
            {
                BehaviorSingleton<AssetManager>.instance.LoadExternalAsset<Texture2D>(gameObject,
                                                                                        profilePicUrl,
                                                                                        AssetLoadCallback,
                                                                                        ProfilePictureCacheStrategy.Name);
            }
            else
            {
                Singleton<Log>.instance.Warning("Trying to fetch null profile pic");
                profilePic.enabled = true;
            }
        }

        /// <summary>
        /// The texture is replaced only when an asset arrived, but the widget is enabled either
        /// way, so a failed load shows the previous texture.
        /// </summary>
        void AssetLoadCallback(string path, Object asset)
        {
            Texture2D texture = asset as Texture2D;
            if (asset != null)
            {
                profilePic.mainTexture = texture;
            }

            profilePic.enabled = true;
        }

        public void OnPress(bool isDown)
        { 
            if (this.PressInsideSelf(isDown))
            {
                ShowProfilePopup();
                Singleton<ZTrackPhpWrapper>.instance.AppendCounter("social", null, "profile_self", "lobby", null, null, "click", null);
            }
        }

        public void OnProfilePicChanged(Casino.Auth.UserData userData, string propertyName, string oldValue, string newValue)
        {
            // Only a changed "picture" value triggers a reload. Other properties and repeated
            // notifications of the same value are ignored.
            if (propertyName == "picture" && oldValue != newValue)
            {
                profilePicUrl = newValue;
                LoadProfilePic();
            }
        }

        public void ShowProfilePopup()
        {
            // Cancelling first means repeated presses leave only the latest profile request
            // pending.
            userProfileFeatureRequest.Cancel();
            userProfileFeatureRequest = CasinoApp.instance.features.Request<UserProfile>(RetrievedProfileFeature);
        }

        private void RetrievedProfileFeature(UserProfile profile)
        {
            // The profile is shown only if Start resolved the user data. It uses the URL currently
            // held here.
            if (pokerUserData != null)
            {
                profile.ShowProfileForSelf(profilePicUrl);
            }
        }

        private void RetrievedAvatarFeature(AvatarsListFeature avatarListFeature)
        {
            // With no selected avatar, no URL is set and the picture stays hidden.
            if (avatarListFeature.selectedAvatar != null)
            {
                WellezoAvatar avatar = avatarListFeature.selectedAvatar;
                profilePicUrl = avatar.GetMediumImageFullUrl();
                LoadProfilePic();
            }
        }

    }
}
