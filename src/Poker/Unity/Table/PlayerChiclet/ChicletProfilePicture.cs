//**
//* Behavior for the player chiclet
//*/


using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.UI;
using UnityEngine;

namespace Wellezo.Poker.Unity.Table.PlayerChiclet
{
    /// <summary>
    /// Shows a player's profile picture in a UITexture through a named dynamic texture atlas. A URL
    /// already in the atlas is referenced directly; otherwise the default texture shows while
    /// AssetManager loads the image and it is added to the atlas. The component holds at most one
    /// atlas reference, tracked by atlasedPictureUrl, releasing it before taking another and on
    /// destroy. It can also follow the signed-in user's big picture through StringInfoChanged.
    /// </summary>
    public class ChicletProfilePicture : Behavior
    {
        [SerializeField] private string dynamicTextureAtlasName;
        [SerializeField] private UITexture playerProfilePicture;
        [SerializeField] private Texture2D defaultTexture;
        [SerializeField] private Color defaultTextureColor;
        /// <summary>
        /// The lever name resolves to a URL that is loaded instead when a requested picture yields
        /// no texture.
        /// </summary>
        [SerializeField] private string defaultPictureUrlLeverName = "feature.UnifiedClient.defaultAvatarPictureBig";
        /// <summary>
        /// Records the URL this component currently references in the atlas, or is empty when it
        /// holds none, so dereferencing matches the earlier reference.
        /// </summary>
        private string atlasedPictureUrl;
        /// <summary>
        /// Prevents attaching HandleProfilePictureChanged twice and tells OnDestroy whether to
        /// detach it.
        /// </summary>
        private bool hasRegisteredForPictureUpdates;

        private void Awake()
        {
            AssertTrue(!string.IsNullOrEmpty(this.dynamicTextureAtlasName), "dynamicTextureAtlasName is not set");
            AssertTrue(this.playerProfilePicture != null, "playerProfilePciture is not set");
            AssertTrue(this.defaultTexture != null, "defaultTexture is not set");
        }

        private void OnDestroy()
        {
            if (hasRegisteredForPictureUpdates)
            {
                // Detaches from user data so the event no longer targets a destroyed component.
                UnregisterForUserProfilePictureChanged();
            }

            if (BehaviorSingleton<AssetManager>.IsInstanceValid())
            {
                // Drops pending load callbacks so AssetLoaded cannot run after destroy.
                BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(this);
            }

            // Releases this component's atlas reference, if any.
            DereferenceAtlasedPicture();
        }

        public void LoadPlayerPicture(string newPictureUrl)
        {
            // see if the picture is already cached and avoid the load event handling if it is
            DynamicTextureAtlasManager textureAtlasManager = DynamicTextureAtlasManager.GetAtlasManager(this.dynamicTextureAtlasName);
            if (textureAtlasManager != null && textureAtlasManager.HasTexture(newPictureUrl))
            {
                // On the cached path ClearPlayerPicture is skipped, so the old picture is swapped
                // directly without a flash of the default texture.
                this.ReferenceAtlasedPicture(newPictureUrl);
                return;
            }

            // Shows the default texture during the load and drops handlers from earlier loads, so
            // an older request cannot overwrite a newer picture.
            ClearPlayerPicture();

            if (BehaviorSingleton<AssetManager>.IsInstanceValid())
            {
                BehaviorSingleton<AssetManager>.instance.LoadExternalAsset<Texture2D>(this, newPictureUrl, AssetLoaded, ProfilePictureCacheStrategy.Name);
            }
        }

        public void RegisterForUserProfilePictureChanged()
        {
            if (this.hasRegisteredForPictureUpdates)
                return;

            if (CasinoApp.instance.user == null)
            {
                Log.instance.Error("Unable to subscribe to profile changed events, there is no user");
                return;
            }

            var userData = CasinoApp.instance.user.userData;
            if (userData == null)
            {
                Log.instance.Error("Unable to subscribe to profile changed events, there is no user data");
                return;
            }

            // The flag is set only once both the user and its data exist, so a failed attempt can
            // be retried.
            this.hasRegisteredForPictureUpdates = true;
            userData.StringInfoChanged += HandleProfilePictureChanged;
        }

        public void UnregisterForUserProfilePictureChanged()
        {
            if (!this.hasRegisteredForPictureUpdates)
                return;

            if (!CasinoApp.IsInstanceValid())
            {
                Log.instance.Error("Unable to unsubscribe from profile change events, invalid CasinoApp instance");
                return;
            }

            if (CasinoApp.instance.user == null)
            {
                Log.instance.Error("Unable to unsubscribe from profile changed events, there is no user");
                return;
            }

            var userData = CasinoApp.instance.user.userData;
            if (userData == null)
            {
                Log.instance.Error("Unable to unsubscribe from profile changed events, there is no user data");
                return;
            }

            // The flag stays set if any check above fails, so OnDestroy will try again.
            this.hasRegisteredForPictureUpdates = false;
            userData.StringInfoChanged -= HandleProfilePictureChanged;
        }

        public void ClearPlayerPicture()
        {
            BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(this);

            DereferenceAtlasedPicture();

            playerProfilePicture.mainTexture = defaultTexture;
            playerProfilePicture.color = this.defaultTextureColor;
            // Resets the UV rect to the whole texture, (0,0) to (1,1), so the default image is
            // shown entire.
            playerProfilePicture.uvRect = new Rect(0, 0, 1, 1);
        }

        private void AssetLoaded(string pictureUrl, object asset)
        {
            var texture = asset as Texture2D;

            // if no texture found, fallback to the default avatar image
            if (texture == null)
            {
                string defaultPictureUrl = CasinoApp.instance.levers.Get<string>(this.defaultPictureUrlLeverName, null);
                // The lever default is 0 wiring; a null lever value is passed straight to
                // LoadPlayerPicture.
                LoadPlayerPicture(defaultPictureUrl);

                return;
            }

            DynamicTextureAtlasManager textureAtlasManager = DynamicTextureAtlasManager.GetAtlasManager(this.dynamicTextureAtlasName);
            if (textureAtlasManager == null)
            {
                Log.instance.Error("Atlas not found, ignoring load, name=\"{0}\"", this.dynamicTextureAtlasName);
                return;
            }

            // The texture is added only if it is absent, since another holder of the same atlas
            // may have added this URL while the load was pending.
            if (!textureAtlasManager.HasTexture(pictureUrl))
            {
                var texturesAdded = textureAtlasManager.AddTexture(pictureUrl, texture);
                if (!texturesAdded)
                {
                    Log.instance.Error("Failed to add texture to atlas - bad reference counting logic");
                    return;
                }
            }            
        
            ReferenceAtlasedPicture(pictureUrl);
        }

        private void HandleProfilePictureChanged(UserData userData, string propertyName, string oldValue, string newValue)
        {
            // Only a real change of "pic_big" reloads the picture.
            if (propertyName == "pic_big" && oldValue != newValue)
            {
                LoadPlayerPicture(newValue);
            }
        }

        private void ReferenceAtlasedPicture(string pictureUrl)
        {
            if(string.IsNullOrEmpty(pictureUrl))
            {
                return;
            }

            DynamicTextureAtlasManager textureAtlasManager = DynamicTextureAtlasManager.GetAtlasManager(this.dynamicTextureAtlasName);
            // If the atlas lacks the texture, the current reference and picture are left
            // unchanged.
            if(textureAtlasManager == null || textureAtlasManager.HasTexture(pictureUrl) == false)
                return;

            // Releasing the old reference first keeps at most one reference per component.
            DereferenceAtlasedPicture();

            textureAtlasManager.ReferenceTexture(pictureUrl, this.playerProfilePicture);
            this.atlasedPictureUrl = pictureUrl;
        }

        private void DereferenceAtlasedPicture()
        {
            if(string.IsNullOrEmpty(this.atlasedPictureUrl) == true)
            {
                return;
            }

            DynamicTextureAtlasManager textureAtlasManager = DynamicTextureAtlasManager.GetAtlasManager(this.dynamicTextureAtlasName);
            if(textureAtlasManager == null || textureAtlasManager.HasTexture(this.atlasedPictureUrl) == false)
                return;

            textureAtlasManager.DereferenceTexture(this.atlasedPictureUrl, this.playerProfilePicture);
            // Clearing the URL makes a second call a no-op.
            this.atlasedPictureUrl = string.Empty;
        }
    }
}
