/*
 * Shows a player's profile picture in a UITexture. The URL comes from a dictionary passed to
 * UpdateFromDictionary, or from the selected avatar of AvatarsListFeature when the dictionary
 * gives none, or from a lever-supplied default after a failed load. The texture stays hidden from
 * Awake until a load finishes, and is then shown even when every source failed. It can also listen
 * to the current user's data and reload when "pic_big" changes. alreadyTriedLoadingDefault limits
 * the default-image fallback to one try per UpdateFromDictionary call.
 */
using System;
using System.Linq;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Avatar;

namespace Wellezo.Poker.UI
{
    public class DynamicPlayerProfilePicture : Behavior
    {
        /// <summary>
        /// Always subscribes to user picture changes on every update, Sometimes only when the
        /// dictionary holds "profileTypeSelf", Never does not subscribe.
        /// </summary>
        public enum WillDisplayUserProfilePicture
        {
            Always,
            Sometimes,
            Never
        }

        private const string DefaultProfilePictureUrlKey = "profile_pic";

        public UITexture profilePic;
        private string profilePicUrl;
        private bool alreadyTriedLoadingDefault = false;

        [Tooltip("(Optional) Use this key for the dictionary lookup instead of \u0027profile_pic\u0027")]
        public string overrideProfilePictureUrlKey;
        private string selectedProfilePictureUrlKey;

        [Tooltip("Whether or not this picture will ever need to update if the user changes their profile picture")]
        public WillDisplayUserProfilePicture willDisplayUserPicture = WillDisplayUserProfilePicture.Sometimes;

        /// <summary>
        /// Starts as a no-op cancelable, so OnDestroy can call Cancel without a null check.
        /// </summary>
        private ICancelable avatarFeatureRequest = EmptyCancelable.Instance;

        public void Awake()
        {
            if (!string.IsNullOrEmpty(overrideProfilePictureUrlKey))
            {
                selectedProfilePictureUrlKey = overrideProfilePictureUrlKey;
            }
            else
            {
                selectedProfilePictureUrlKey = DefaultProfilePictureUrlKey;
            }
            // Kept hidden until AssetLoadCallback or an empty-URL load enables it.
            profilePic.enabled = false;
            alreadyTriedLoadingDefault = false;
        }

        public void OnDestroy()
        {
            avatarFeatureRequest.Cancel();

            // Download callbacks are tied to this gameObject, so removing them keeps a late
            // download from reaching a destroyed component; the validity check skips this if the
            // manager itself is gone.
            if (BehaviorSingleton<AssetManager>.IsInstanceValid())
            {
                BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(gameObject);
            }
            UnregisterForUserProfilePictureChanged();
        }

        private void LoadProfilePic()
        {
            if (!string.IsNullOrEmpty(profilePicUrl))
            {
                BehaviorSingleton<AssetManager>.instance.LoadExternalAsset<Texture2D>(
                    gameObject,
                    profilePicUrl,
                    AssetLoadCallback,
                    ProfilePictureCacheStrategy.Name);
            }
            else
            {
                // With no URL nothing is requested; the texture is simply shown as it stands.
                Singleton<Log>.instance.Warning("DynamicPlayerProfilePicture trying to fetch null profile picture");
                profilePic.enabled = true;
            }
        }

        private void LoadDefaultProfilePic()
        {
            profilePicUrl = CasinoApp.instance.levers.Get<string>("feature.UnifiedClient.defaultAvatarPictureBig", null);
            // Set before loading, so a failed default reaches the warning in AssetLoadCallback
            // instead of requesting the default again.
            alreadyTriedLoadingDefault = true;
            LoadProfilePic();
        }

        private void AssetLoadCallback(string path, UnityEngine.Object asset)
        {
            Texture2D texture = asset as Texture2D;
            if (asset != null)
            {
                profilePic.mainTexture = texture;
            }
            else
            {
                // The first failure falls back to the default and returns with the texture still
                // hidden; it is shown only after the default's own result.
                if (!alreadyTriedLoadingDefault)
                {
                    LoadDefaultProfilePic();
                    return;
                }
                Singleton<Log>.instance.Warning("DynamicPlayerProfilePicture failing to load asset, and default has already been attempted.");
            }
            profilePic.enabled = true;
        }

        private void RetrievedAvatarFeature(AvatarsListFeature avatarListFeature)
        {
            if (avatarListFeature.selectedAvatar != null)
            {
                WellezoAvatar selectedAvatar = avatarListFeature.selectedAvatar;
                profilePicUrl = selectedAvatar.GetMediumImageFullUrl();
                LoadProfilePic();
            }
            else
            {
                LoadDefaultProfilePic();
            }
        }

        public void UpdateFromDictionary(CheckableDictionary dictionary)
        {
            if (dictionary == null)
            {
                return;
            }
            // Unsubscribing first means repeated updates never attach the handler more than once.
            UnregisterForUserProfilePictureChanged();

            // && binds tighter than ||, so this reads: Always, or Sometimes with the
            // "profileTypeSelf" key present.
            if (willDisplayUserPicture == WillDisplayUserProfilePicture.Always || willDisplayUserPicture == WillDisplayUserProfilePicture.Sometimes && dictionary.Contains("profileTypeSelf"))
            {
                RegisterForUserProfilePictureChanged();
            }
            // Reset so each new dictionary gets one fallback to the default image.
            alreadyTriedLoadingDefault = false;

            // If neither key is present, profilePicUrl keeps the value from the previous call.
            if (dictionary.Contains(selectedProfilePictureUrlKey))
            {
                profilePicUrl = dictionary.GetString(selectedProfilePictureUrlKey, string.Empty);
            }

            // A "preloaded_profile_pic" entry overrides the URL taken from the selected key.
            if (dictionary.Contains("preloaded_profile_pic"))
            {
                profilePicUrl = dictionary.GetString("preloaded_profile_pic", profilePicUrl);
            }

            if (!string.IsNullOrEmpty(profilePicUrl))
            {
                LoadProfilePic();
            }
            else
            {
                Singleton<Log>.instance.Warning("DynamicPlayerProfilePicture - Attempting to load avatar b/c dictionary key is null, empty, or not set.");
                // Turns the AvatarsListFeature lever on before requesting the feature;
                // RetrievedAvatarFeature then loads the selected avatar's medium image, or the
                // default when no avatar is selected.
                CasinoApp.instance.levers.Set("AvatarsListFeature", true);
                avatarFeatureRequest = CasinoApp.instance.features.Request<AvatarsListFeature>(
                    RetrievedAvatarFeature,
                    true);
            }
        }

        private void RegisterForUserProfilePictureChanged()
        {
            // With no user or user data loaded, no subscription is made and no change
            // notifications arrive.
            if (CasinoApp.instance.user != null && CasinoApp.instance.user.userData != null)
            {
                CasinoApp.instance.user.userData.StringInfoChanged += HandleProfilePictureChanged;
            }
        }

        private void UnregisterForUserProfilePictureChanged()
        {
            if (CasinoApp.instance.user != null && CasinoApp.instance.user.userData != null)
            {
                CasinoApp.instance.user.userData.StringInfoChanged -= HandleProfilePictureChanged;
            }
        }

        private void HandleProfilePictureChanged(UserData userData, string propertyName, string oldValue, string newValue)
        {
            // Only "pic_big" changes trigger a reload, and only when the value really differs.
            if (propertyName == "pic_big" && oldValue != newValue)
            {
                profilePicUrl = newValue;
                LoadProfilePic();
            }
        }
    }
}
