/*
 * Shows a banner asking the user to accept or decline a buddy request from another player. Start
 * requests the BuddyRequestFeature and hides the banner. When the feature arrives, the two buttons
 * are wired and the banner is shown; if the feature fails, the banner is discarded. The caller
 * sets playerZid and profilePictureUrl and uses RefreshPlayerImage and SetPlayerName to fill the
 * image and the text. Both displaying the banner and pressing a button record a tracking counter,
 * and either button dismisses the banner.
 */
using System;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.StatTracking;

namespace Wellezo.Poker.Features.Buddies
{
    public class BuddyRequestBanner : OneImageBanner
    {
        public const string LocalizationToken = "addbuddy.message";

        public string playerZid;
        public string profilePictureUrl;

        [SerializeField] private UILabel notificationLabel;
        [SerializeField] private GameObject acceptButton;
        [SerializeField] private GameObject declineButton;

        private BuddyRequestFeature buddyRequests;

        // Cancelable requests
        private ICancelable buddyRequestFeatureRequest = EmptyCancelable.Instance;

        //Unity methods
        public override void Start()
        {
            base.Start();
            buddyRequestFeatureRequest = CasinoApp.instance.features.Request<BuddyRequestFeature>(BuddyRequestFeatureLoaded, BuddyRequestFeatureFailed);
            // The banner stays hidden until the feature has loaded and the buttons are wired.
            gameObject.SetActive(false);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            
            UIEventListener.Get(acceptButton).onPress -= OnButtonPressed;
            UIEventListener.Get(declineButton).onPress -= OnButtonPressed;

            // The asset handlers are removed only while the AssetManager instance is still valid,
            // so the banner can be destroyed after the AssetManager is gone.
            if(BehaviorSingleton<AssetManager>.IsInstanceValid())
           {
                // Drops any pending image-load callbacks tied to this object, so AssetLoadCallback
                // cannot run after the banner is destroyed.
                BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(gameObject);
            }

            // Cancels the feature request if it is still pending, so BuddyRequestFeatureLoaded
            // cannot run on a destroyed banner.
            buddyRequestFeatureRequest.Cancel();
        }

        /// <summary>
        /// Retrieves the user's Facebook image if it has been set, otherwise hides the image.
        /// </summary>
        public void RefreshPlayerImage()
        {
            // With no URL the image is hidden. With a URL, the texture is loaded and
            // AssetLoadCallback turns the image back on.
            if (string.IsNullOrEmpty(profilePictureUrl))
            {
                if (image == null)
                {
                    Singleton<Log>.instance.Error("Image not set in Buddy Request Banner", "Feature", "BuddyRequestBanner");
                }
                else
                {
                    image.enabled = false;
                }
            }
            else
            {
                // The load is tied to gameObject, which lets OnDestroy remove its handler by
                // object.
                BehaviorSingleton<AssetManager>.instance.LoadExternalAsset<Texture2D>(gameObject, profilePictureUrl,
                    AssetLoadCallback, ProfilePictureCacheStrategy.Name);
            }
        }

        /// <summary>
        /// Sets the player name in the notification label. 
        /// </summary>
        /// <param name="playerName">The player's name that had requested to add the user as a buddy.</param>
        public void SetPlayerName(string playerName)
        {
            // The localized string is used as a format string, with the player name as argument
            // {0}.
            notificationLabel.text = string.Format(LocalizationToken.ZLocalize(), playerName);
        }
        
        private void AssetLoadCallback(string path, UnityEngine.Object asset)
        {
            if(image == null)
            {
                Singleton<Log>.instance.Error("Live join popup banner image not set in BuddyRequestBanner", "Feature");
                return;
            }

            Texture2D texture = asset as Texture2D;
            if (asset == null)
            {
                Singleton<Log>.instance.Error("Image path=" + path + " could not be loaded in BuddyRequestBanner", "Feature", "Asset");
                return;
            }
            
            // The image is enabled only once a texture has arrived.
            image.enabled = true;
            image.mainTexture = texture;
        }

        private void BuddyRequestFeatureLoaded(BuddyRequestFeature buddyRequests)
        {
            this.buddyRequests = buddyRequests;

            // The buttons are wired only here, so no press can reach OnButtonPressed before
            // buddyRequests is set.
            UIEventListener.Get(acceptButton).onPress += OnButtonPressed;
            UIEventListener.Get(declineButton).onPress += OnButtonPressed;
            
            gameObject.SetActive(true);
        }

        private void BuddyRequestFeatureFailed()
        {
            // Without the feature the banner cannot act, so it is discarded instead of shown.
            Discard();
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            var section = "social";
            string subsection1 = null;
            var subsection2 = "profile_other";
            // When there is no current location, the tracking call is reported as failed instead
            // of counted.
            var subsection3 = ZTrackUtil.CurrentLocation();
            var rseSrc = "add_buddy";
            var game_mode_type = "receive";
            var game_rseAction = "view";

            if (subsection3 == null)
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(section, subsection1, subsection2, subsection3, rseSrc, game_mode_type, game_rseAction);
            }
            else
            {
                Singleton<ZTrackPhpWrapper>.instance.AppendCounter(section, subsection1, subsection2, subsection3, rseSrc, game_mode_type, game_rseAction);
            }

            // No data is passed on display; OnDismissed below does the same on dismissal.
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return PopupDismissedEventArgs.EmptyInstance;
        }

        private void OnButtonPressed(GameObject button, bool isDown)
        {
            // Acts only on release and ignores the press-down event, so each click runs once.
            if (isDown)
            {
                return;
            }

            bool forceFail = false;
            var section = "social";
            string subsection1 = null;
            var subsection2 = "profile_other";
            var subsection3 = ZTrackUtil.CurrentLocation();
            var rseSrc = "add_buddy";
            // Stays null when the banner was set up wrongly, and is passed as null to the failure
            // report.
            string game_mode_type = null;
            var game_rseAction = "click";

            if (subsection3 == null)
            {
                forceFail = true;
            }

            // Both a player id and the loaded feature are needed; without either, nothing is sent
            // and the click is tracked as failed.
            if (!string.IsNullOrEmpty(playerZid) && buddyRequests != null)
            {
                // Any button other than acceptButton counts as a decline.
                if (button == acceptButton)
                {
                    buddyRequests.AcceptBuddyRequest(playerZid);
                    game_mode_type = "accept";
                }
                else
                {
                    buddyRequests.IgnoreBuddyRequest(playerZid);
                    game_mode_type = "decline";
                }
            }
            else
            {
                forceFail = true;
                Singleton<Log>.instance.Error("Buddy Request Banner: Unable to complete action for button {0} because the banner was setup incorrectly", button.name, "Feature", "BuddyReqeustBanner");
            }

            if (forceFail)
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(section, subsection1, subsection2, subsection3, rseSrc, game_mode_type, game_rseAction);
            }
            else
            {
                Singleton<ZTrackPhpWrapper>.instance.AppendCounter(section, subsection1, subsection2, subsection3, rseSrc, game_mode_type, game_rseAction);
            }

            // The banner is dismissed in every case, even when no request was sent.
            Dismiss();
        }
    }
}
