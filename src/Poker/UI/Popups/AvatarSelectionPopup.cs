using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.UI;
using Wellezo.Poker.Features.Avatar;
using Wellezo.Poker.UI.Avatar;
using DarkTonic.MasterAudio;
using UnityEngine;
using Wellezo.Casino;

namespace Wellezo.Poker.UI.Popups
{
    /// <summary>
    /// Lists avatars to choose from in this order: the selected avatar, then the Facebook avatar,
    /// then the rest of the list.
    /// </summary>
    public class AvatarSelectionPopup : Popup
    {
        /// <summary>
        /// Close button
        /// </summary>
        public UIButton closeButton;

        /// <summary>
        /// Avatars grid.
        /// </summary>
        public UIGrid contentGrid;

        /// <summary>
        /// Width / Height of avatar button
        /// </summary>
        public int pictureSquareWidth;

        /// <summary>
        /// A string identifying the sound effect to play when the mouse button is pushed down.
        /// </summary>
        public string mouseDownSound;

        /// <summary>
        /// Masked avatar material
        /// </summary>
        public Material avatarMaterial;

        /// <summary>
        /// ZTrack phylum.
        /// </summary>
        public string zTrackPhylum = string.Empty;

        /// <summary>
        /// Avatar feature
        /// </summary>
        private AvatarsListFeature feature;

        /// <summary>
        /// Starts as the empty cancelable so OnDestroy can cancel even if Start never made the
        /// request.
        /// </summary>
        private ICancelable avatarListFeatureRequest = EmptyCancelable.Instance;


        /// <summary>
        /// Called when the behaviour is awoken at the right point in the execution sequence.
        /// </summary>
        public void Awake()
        {
            // Every avatar tile's ButtonClicker gets this sound, so an empty value is flagged at
            // wake-up.
            Behavior.AssertTrue(!string.IsNullOrEmpty(this.mouseDownSound), "this.mouseDownSound was null or empty", "audio", "avatar");
        }

        /// <summary>
        /// Called when the script becomes enabled and active for the first time.
        /// </summary>
        public override void Start()
        {
            base.Start();
            Singleton<PopupManager>.instance.DisplayNextPopup();

            // Avatar tiles are built only once the feature arrives. Until then the grid stays
            // empty.
            avatarListFeatureRequest = CasinoApp.instance.features.Request<AvatarsListFeature>(OnFeatureInitialized, false);
        }

        /// <summary>
        /// Closes the popup.
        /// </summary>
        public void OnClose()
        {
            this.Dismiss();
        }

        /// <summary>
        /// Called when the behaviour is destroyed.
        /// </summary>
        public override void OnDestroy()
        {
            BehaviorSingleton<AssetManager>.instance.UnloadUnusedAssets();
            // Cancelled here so the callback cannot build tiles under a popup that is being
            // destroyed.
            avatarListFeatureRequest.Cancel();
            base.OnDestroy();
        }

        /// <summary>
        /// Triggered when Popup Has Been Displayed
        /// </summary>
        /// <returns></returns>
        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        /// <summary>
        /// Triggered when Popup Has Been Dismissed
        /// </summary>
        /// <returns></returns>
        protected override PopupDismissedEventArgs OnDismissed()
        {
            return PopupDismissedEventArgs.EmptyInstance;
        }

        #region Private Methods

        /// <summary>
        /// Called when the avatars feature request completes
        /// </summary>
        private void OnFeatureInitialized(AvatarsListFeature feature) 
        {
            this.feature = feature;
            WellezoAvatar selected = this.feature.selectedAvatar;
            if (selected != null)
            {
                string url = selected.GetMediumImageFullUrl();
                CreateAvatarObject(selected, url);
            }

            // add the Facebook avatar right after the selected one
            FacebookAvatar fbAvatar = this.feature.fbAvatar;
            // The Facebook avatar is added only when it has a medium image that the asset manager
            // reports as loadable.
            if (fbAvatar != null && !string.IsNullOrEmpty(fbAvatar.imageMedium)
                && BehaviorSingleton<AssetManager>.instance.AssetIsLoadable(fbAvatar.imageMedium))
            {
                CreateAvatarObject(fbAvatar, fbAvatar.imageMedium);
                
            }

            for (int i = 0, count = this.feature.AvatarList.Count; i < count; i++)
            {
                WellezoAvatar avatar = this.feature.AvatarList.GetObject(i) as WellezoAvatar;
                // The selected avatar was already added first, so it is skipped here to avoid a
                // duplicate. Entries that are not WellezoAvatar come back null from the cast and
                // are skipped too.
                if (avatar == this.feature.selectedAvatar || avatar == null)
                {
                    continue;
                }

                string url = avatar.GetMediumImageFullUrl();
                CreateAvatarObject(avatar, url);
            }

            // Tiles were added after the grid's last layout, so a reposition is requested to place
            // them.
            contentGrid.repositionNow = true;
        }


        /// <summary>
        /// Create an individual avatar object
        /// </summary>
        private void CreateAvatarObject(AvatarBase avatar, string imgUrl)
        {
            GameObject avatarObject = new GameObject();

            BoxCollider collider = avatarObject.AddComponent<BoxCollider>();
            collider.isTrigger = true;
            // The collider matches the square picture, so the whole tile takes presses.
            collider.size = new Vector3(this.pictureSquareWidth, this.pictureSquareWidth, 1);

            AvatarSelector script = avatarObject.AddComponent<AvatarSelector>();
            script.avatar = avatar;
            script.avatarPopup = this;

            DraggableButtonScript buttonScript = avatarObject.AddComponent<DraggableButtonScript>();
            // The button invokes its handler by this name, so it must keep matching the handler's
            // method name.
            buttonScript.methodName = "OnSelected";

            StretchableTexture sTexture = avatarObject.AddComponent<StretchableTexture>();
            // The texture starts empty and LoadAvatarPicture fills it in later.
            sTexture.mainTexture = null;

            UIPanel panel = this.contentGrid.GetComponent<UIPanel>();
            // The depth is derived from the grid panel. For example, a panel depth of 5 gives 6.
            sTexture.depth = panel.depth + 1;

            avatarObject.AddComponent<EmptyWidget>();

            avatarObject.AddComponent<UIDragScrollView>();

            ButtonClicker clicker = avatarObject.AddComponent<ButtonClicker>();

            Behavior.AssertTrue(null != clicker, "No ButtonClicker component was found on avatarObject", "avatar");

            clicker.mouseDownSound = this.mouseDownSound;

            AvatarPicture picture = avatarObject.AddComponent<AvatarPicture>();
            picture.avatarTexture = sTexture;
            picture.material = this.avatarMaterial;
            // Width and height are both pictureSquareWidth, which keeps the picture square and the
            // same size as the collider.
            picture.avatarTexture.width = this.pictureSquareWidth;
            picture.avatarTexture.height = this.pictureSquareWidth;
            picture.LoadAvatarPicture(imgUrl);
            // Parented under the grid so the grid's reposition lays it out. The transform is reset
            // after parenting.
            avatarObject.transform.parent = contentGrid.transform;
            avatarObject.transform.SetIdentityTransformation();
        }

        #endregion
    }
}
