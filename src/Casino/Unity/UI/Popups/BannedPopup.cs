using UnityEngine;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.Assets;

namespace Wellezo.Casino.Unity.UI.Popups
{
    /// <summary>
    /// Class representing the banned popup.
    /// </summary>
    /// This has been added as a base class for simply warned popup and sequential migration in future modifications 
    public class BannedPopup : Popup
    {
        // Status IDs
        protected const int BanStatusWarned = -1;
        /// <summary>
        /// Values of status_id from the ban result. Statuses 1, 2 and 3 all use the suspended
        /// layout, and any other value uses the warning layout.
        /// </summary>
        protected const int BanStatusBanned = 0;
        protected const int BanStatusSuspended = 1;
        protected const int BanStatusUnderInvestigation = 2;
        protected const int BanStatusSuspendStands = 3;

        // Dictionary keys
        protected const string StatusDictKey = "status_id";
        /// <summary>
        /// status_id and points are parsed from string values. Missing keys keep the field
        /// defaults, so a missing status_id means a warning.
        /// </summary>
        protected const string PointsDictKey = "points";
        protected const string TosUrlDictKey = "tos_url";
        protected const string ContactUsUrlDictKey = "support_url";

        // Clicked button indexes
        public const int TosButtonClicked = 0;
        /// <summary>
        /// Indexes reported when the popup is dismissed. buttonIndex stays at -1 when the popup is
        /// closed through Cancel.
        /// </summary>
        public const int ContactUsButtonClicked = 1;
        public const int AcceptPenaltyButtonClicked = 2;
        /// <summary>
        /// Pixels added to both anchors to centre the remaining buttons once accept penalty is
        /// hidden.
        /// </summary>
        public const int ButtonOffsetX = 270;

        // Popup texts
        protected const string WarnedPopupTitleKey = "warned.title";
        protected const string WarnedPopupBodyKey = "warned.body";
        protected const string BannedPopupTitleKey = "banned.title";
        protected const string BannedPopupBodyKey = "banned.body";
        protected const string SuspendedPopupTitleKey = "suspended.title";
        protected const string SuspendedPopupBodyKey = "suspended.body";

        // Button texts
        protected const string TOSTextKey = "banned.tosText";
        protected const string ContactUsTextKey = "banned.contactUs";
        protected const string AcceptPenaltyTextKey = "banned.acceptPenalty";
        /// <summary>
        /// Must match the localization entry exactly.
        /// </summary>
        protected const string WarnedAckTextKey = "warned.acknowlwdgement";

        // Refactored ztrack calls
        protected const string ZtrackCounterFlow = "player_ban_suspend";
        /// <summary>
        /// Passed to AppendCounter after the counter name, in the order kingdom, phylum, class,
        /// family, genus. The class comes from the status.
        /// </summary>
        protected const string ZtrackKingdom = "popup_dialog";
        protected const string ZtrackPhylum = "app_entry";
        protected const string ZtrackClassSuspend = "suspend";
        protected const string ZtrackClassBanned = "ban";
        protected const string ZtrackClassWarned = "warn";
        protected const string ZtrackFamilyTOS = "tos";
        protected const string ZtrackFamilyContactUs = "contact_us";
        protected const string ZtrackFamilyAcceptPenalty = "accept_penalty";
        protected const string ZtrackFamilyUnderstand = "i_understand";
        protected const string ZtrackGenusView = "view";
        protected const string ZtrackGenusClose = "close";
        protected const string ZtrackGenusClick = "click";

        // Inspector fields
        public GameObject tosButton;
        public GameObject contactUsButton;
        public GameObject acceptPenaltyButton;
        public GameObject cancelButton;

        [SerializeField]
        protected UILabel tosButtonLabel;
        [SerializeField]
        protected UILabel contactUsButtonLabel;
        [SerializeField]
        protected UILabel acceptPenaltyLabel;
        [SerializeField]
        protected UISprite contactUsButtonSprite;
        /// <summary>
        /// Not serialized; filled from the button objects in Awake.
        /// </summary>
        protected UIAnchor tosButtonAnchor;
        protected UIAnchor contactUsButtonAnchor;

        // Custom Event handlers
        public event ButtonClicked AcceptPenaltyClicked;
        public event ButtonClicked WarningAcknowledgedClicked;

        // Private variables
        private int buttonIndex = -1;
        private GameObject button;
        private int statusId = -1;
        private int points = 0;
        private string tosUrl = string.Empty;
        private string contactUsUrl = string.Empty;

        public void Awake()
        {
            AssertTrue(this.tosButton != null, "this.tosButton is null in BannedPopup");
            AssertTrue(this.contactUsButton != null, "this.contactUsButton is null in BannedPopup");
            AssertTrue(this.acceptPenaltyButton != null, "this.acceptPenaltyButton is null in BannedPopup");
            AssertTrue(this.cancelButton != null, "this.cancelButton is null in BannedPopup");
            AssertTrue(this.tosButtonLabel != null, "this.tosButtonLabel is null in BannedPopup");
            AssertTrue(this.contactUsButtonLabel != null, "this.contactUsButtonLabel is null in BannedPopup");
            AssertTrue(this.contactUsButtonSprite != null, "this.contactUsButtonSprite is null in BannedPopup");
            AssertTrue(this.acceptPenaltyLabel != null, "this.acceptPenaltyLabel is null in BannedPopup");

            // Each button must carry a UIAnchor.
            if (this.tosButtonAnchor == null)
            {
                this.tosButtonAnchor = tosButton.GetComponent<UIAnchor>();
                AssertTrue(this.tosButtonAnchor != null, "this.tosButtonAnchor is null in BannedPopup");
            }

            if (this.contactUsButtonAnchor == null)
            {
                this.contactUsButtonAnchor = contactUsButton.GetComponent<UIAnchor>();
                AssertTrue(this.contactUsButtonAnchor != null, "this.contactUsButtonAnchor is null in BannedPopup");
            }

            // Hidden by default; only the suspended statuses show it again.
            this.acceptPenaltyButton.gameObject.SetActive(false);
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            // Cancel screen load and logout of user.
            // Need to make sure player goes back to the welcome screen
            BehaviorSingleton<ScreenManager>.instance.CancelScreenLoad();
            // Runs for every dismissal, whichever button caused it, including the warning
            // acknowledgement and accept penalty.
            if (CasinoApp.instance.user != null)
            {
                CasinoApp.instance.user.LogOut(Casino.Auth.User.LogoutReason.UserRequested);
            }

            return new PopupDismissedEventArgs(this.buttonIndex, this.button);
        }

        /// <summary>
        /// Call once after Awake. It reads the ban result, sets the texts and the layout for the
        /// status, and sends the view event. The view event's track class depends on status_id, so
        /// status_id must be read first.
        /// </summary>
        public void InitializePopup(CheckableDictionary banResult)
        {
            // If ban parameters are available
            if (banResult != null)
            {
                // Override default values in the local variables
                this.statusId = banResult.GetIntFromString(BannedPopup.StatusDictKey, BannedPopup.BanStatusWarned);
                // The suspended body text is formatted with points, which stay 0 when the key is
                // missing.
                this.points = banResult.GetIntFromString(BannedPopup.PointsDictKey, this.points);
                this.tosUrl = banResult.GetString(BannedPopup.TosUrlDictKey, this.tosUrl);
                this.contactUsUrl = banResult.GetString(BannedPopup.ContactUsUrlDictKey, this.contactUsUrl);
            }

            // Set all button texts
            this.tosButtonLabel.text = BannedPopup.TOSTextKey.ZLocalize();
            // Set before the switch because the warning case overwrites this label with the
            // acknowledgement text.
            this.contactUsButtonLabel.text = BannedPopup.ContactUsTextKey.ZLocalize();

            // Track popup view on ZTrack
            this.TrackStats(null, ZtrackGenusView);

            // Configure popup according to status ID
            switch (this.statusId)
            {
                // Banned
                case BannedPopup.BanStatusBanned:
                    // Set popup title and body text
                    this.titleLabel.text = BannedPopup.BannedPopupTitleKey.ZLocalize();
                    this.bodyLabel.text = BannedPopup.BannedPopupBodyKey.ZLocalize();

                    // Configure buttons properly
                    this.PositionButtons();

                    break;

                // Suspended
                // UNDER_INVESTIGATION and SUSPEND_STANDS defaults to suspended as in portal design
                case BannedPopup.BanStatusSuspended:
                case BannedPopup.BanStatusUnderInvestigation:
                case BannedPopup.BanStatusSuspendStands:
                    // Set popup title and body text
                    this.titleLabel.text = BannedPopup.SuspendedPopupTitleKey.ZLocalize();
                    // The points value is passed as the format argument of the suspended body
                    // text.
                    this.bodyLabel.text = BannedPopup.SuspendedPopupBodyKey.ZLocalize(this.points);

                    // Only the suspended statuses show accept penalty. They skip PositionButtons,
                    // so the ToS and contact buttons keep their original offsets.
                    this.acceptPenaltyButton.gameObject.SetActive(true);
                    // By default, just deactivating parent is not enough.
                    // due to non-unified-client support, let the labels deactivate themselves
                    foreach (Transform t in acceptPenaltyButton.transform)
                    {
                        t.gameObject.SetActive(true);
                    }

                    // Set accept penalty button's label
                    this.acceptPenaltyLabel.text = BannedPopup.AcceptPenaltyTextKey.ZLocalize();

                    break;

                // Warnings
                case BannedPopup.BanStatusWarned:
                // Any status outside the known values also gets the warning layout.
                default:
                    // Set popup title and body text
                    this.titleLabel.text = BannedPopup.WarnedPopupTitleKey.ZLocalize();
                    this.bodyLabel.text = BannedPopup.WarnedPopupBodyKey.ZLocalize();

                    // Assign I understand texts for contact us button and adjust the preferences
                    this.contactUsButtonLabel.text = BannedPopup.WarnedAckTextKey.ZLocalize();
                    // Must name a sprite in the button's atlas.
                    this.contactUsButtonSprite.spriteName = "prim_up";

                    this.PositionButtons();
                    // Warnings offer no cancel; only the ToS button and the acknowledgement button
                    // stay visible.
                    this.cancelButton.SetActive(false);

                    break;
            }
        }

        // Adjusts button positions according to available button items
        private void PositionButtons()
        {
            // Position buttons on the center
            this.tosButtonAnchor.pixelOffset.x += BannedPopup.ButtonOffsetX;
            // Added, not assigned, so each call shifts the buttons again; PositionButtons must run
            // only once per popup.
            this.contactUsButtonAnchor.pixelOffset.x += BannedPopup.ButtonOffsetX;

            // Deactivate accept penalty button
            this.acceptPenaltyButton.SetActive(false);
        }

        // TOS button click handler
        public void OnToSButtonClick()
        {
            // Set clicked button indexes and open requested URL
            this.buttonIndex = BannedPopup.TosButtonClicked;
            this.button = tosButton;

            // Track ToS button click on ZTrack
            this.TrackStats(ZtrackFamilyTOS, ZtrackGenusClick);

            // The popup stays open; the index and the button are only recorded for a later
            // dismissal.
            Application.OpenURL(this.tosUrl);
        }

        // Contact us button click handler
        public void OnContactUsButtonClick()
        {
            // Set clicked button indexes and open requested URL
            this.buttonIndex = BannedPopup.ContactUsButtonClicked;
            this.button = this.contactUsButton;

            // If it's a warning, than it's an "I understand" button
            if (this.statusId != BanStatusBanned && this.statusId != BanStatusSuspended &&
                this.statusId != BanStatusUnderInvestigation && this.statusId != BanStatusSuspendStands)
            {
                // Track understand button click on ZTrack
                this.TrackStats(ZtrackFamilyUnderstand, ZtrackGenusClick);

                // Raised before Dismiss, so subscribers run while the popup is still displayed.
                if (this.WarningAcknowledgedClicked != null)
                {
                    this.WarningAcknowledgedClicked();
                }

                // Send click event and dismiss
                this.Dismiss();
            }
            // If not a warning, simply open external url
            else
            {
                // Track accept conntact us button click on ZTrack
                this.TrackStats(ZtrackFamilyContactUs, ZtrackGenusClick);

                Application.OpenURL(this.contactUsUrl);
            }
        }

        // Accept penalty button click handler
        public void OnAcceptPenaltyButtonClick()
        {
            // Set clicked button indexes
            this.buttonIndex = BannedPopup.AcceptPenaltyButtonClicked;
            this.button = this.acceptPenaltyButton;

            // Track accept penalty button click on ZTrack
            this.TrackStats(ZtrackFamilyAcceptPenalty, ZtrackGenusClick);

            // Send click event
            if (this.AcceptPenaltyClicked != null)
            {
                // Raised before Dismiss, so subscribers run while the popup is still displayed.
                this.AcceptPenaltyClicked();
            }

            // Dismiss
            this.Dismiss();
        }

        // Cancel button click handler
        public void OnCancelClick()
        {
            // Track close on ZTrack
            this.TrackStats(null, ZtrackGenusClose);

            // Dismiss popup and logout
            this.Dismiss();

            // The same cancel and logout also appear in OnDismissed.
            BehaviorSingleton<ScreenManager>.instance.CancelScreenLoad();
            if (CasinoApp.instance.user != null)
            {
                CasinoApp.instance.user.LogOut(Casino.Auth.User.LogoutReason.UserRequested);
            }
        }

        // Returns ZTrack class string according to available status ID
        private string GetTrackClass()
        {
            // Suspend is the default class, covering every status other than banned and warned.
            string trackClass = ZtrackClassSuspend;

            if (this.statusId == BanStatusBanned)
            {
                trackClass = ZtrackClassBanned;
            }
            else if (this.statusId == BanStatusWarned)
            {
                trackClass = ZtrackClassWarned;
            }

            return trackClass;
        }

        // Tracks the stats provided on the ban/suspend counter flow
        private void TrackStats(string family, string genus)
        {
            ZTrackPhpWrapper.instance.AppendCounter(ZtrackCounterFlow, null, ZtrackKingdom, ZtrackPhylum,
                GetTrackClass(), family, genus);
        }
    }
}
