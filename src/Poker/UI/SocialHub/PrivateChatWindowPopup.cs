using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.UI.Profile;

namespace Wellezo.Poker.UI.SocialHub
{
    /// <summary>
    /// Popup hosting one private chat. Awake requires all three serialized parts, and Initialize
    /// must run before the chat is used because it hands the buddy's ids to each part.
    /// </summary>
    public class PrivateChatWindowPopup : Popup
    {
        /// <summary>
        /// Pass this into <see cref="Wellezo.Casino.Unity.UI.Popups.PopupFactory"/>.CreatePopup to get a PrivateChatWindowPopup
        /// </summary>
        public const string PrefabName = "PrivateChatWindowPopup";

        [SerializeField]
        private PrivateChatWindowController windowController;

        [SerializeField]
        private ReportAbuseButton abuseButton;

        [SerializeField]
        private PrivateChatWindowPopupTracker tracker;

        #region Unity
        private void Awake()
        {
            Behavior.AssertTrue(windowController != null, "windowController is not set");
            Behavior.AssertTrue(abuseButton != null, "Report Abuse button not set");
            Behavior.AssertTrue(tracker != null, "Stat tracker not set");
        }
        #endregion

        /// <summary>
        /// Sets the buddy you would like to have a private chat with for instance when you
        /// click on "yay I have unread messages" or a thank you notification
        /// </summary>
        public void Initialize(long buddyZLiveId, string buddyImageUrl, string buddySnUid)
        {
            // The abuse button gets the social-network uid, while the tracker gets the numeric id
            // as text, e.g. 12345 becomes "12345".
            abuseButton.zid = buddySnUid;
            tracker.buddyZLiveId = buddyZLiveId.ToString();
            windowController.Initialize(buddyZLiveId, buddyImageUrl);
        }

        #region Display / Dismiss event handlers
        /// <summary>
        /// Display and dismiss carry no data, so listeners only receive the shared empty args.
        /// </summary>
        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return PopupDismissedEventArgs.EmptyInstance;
        }

        public void CloseButtonPressed()
        {
            Dismiss();
        }
        #endregion
    }
}
