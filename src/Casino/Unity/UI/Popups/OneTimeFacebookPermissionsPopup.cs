/*
 * Shows a Facebook permissions popup, either once after authentication or in context from
 * elsewhere, depending on `originationLocation`. That value selects the counter and kingdom sent
 * with the view and close actions through TrackFacebookPermissionsRequest. The edit-permissions
 * button is wired in OnInitializeFinished. Pressing it records result 0, registers the popup on
 * accept, raises `buttonClicked` and dismisses. Cancel tracks a close, raises `cancelClicked` and
 * dismisses with result -1.
 */
using System;
using UnityEngine;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Social;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.Messaging;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Network;
using Wellezo.Poker.UI.Messaging;

namespace Wellezo.Casino.Unity.UI.Popups
{
    /// <summary>
    /// Popup display with single button
    /// </summary>
    public class OneTimeFacebookPermissionsPopup : BaseMessagingPopup
    {
        public const string ContextualPopupActionView = "view";
        public const string ContextualPopupActionClick = "click";
        public const string ContextualPopupActionClose = "close";

        public const int PermsButtonClicked = 0;

        public const string Name = "OneTimeFacebookPermissionsPopup";
        public const string DefaultOriginationLocation = "post_auth";
        public const string OnetimePopupCounter = "onetime_fb_popup";
        public const string ContextualPopupCounter = "contextual_unified_popup";

        public event ButtonClicked cancelClicked;
        public event ButtonClicked buttonClicked;

        public UILabel buttonLabel;

        /// <summary>
        /// The default "post_auth" selects the onetime_fb_popup counter with an empty kingdom; any
        /// other value, such as "lobby", selects contextual_unified_popup and uses the value itself
        /// as the kingdom.
        /// </summary>
        public string originationLocation = DefaultOriginationLocation;

        [SerializeField]
        private GameObject editPermsButton;

        private int buttonPressed = -1;

        public string popupZtrackCounter
        {
            get
            {
                // The comparison is called on the constant, so a null location selects the
                // contextual counter rather than throwing.
                if (DefaultOriginationLocation.Equals(originationLocation))
                {
                    return OnetimePopupCounter;
                }
                return ContextualPopupCounter;
            }
        }

        public string popupZtrackKingdom
        {
            get
            {
                if (DefaultOriginationLocation.Equals(originationLocation))
                {
                    return string.Empty;
                }
                return originationLocation;
            }
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            SendTrackRequest(ContextualPopupActionView);
            // The view is tracked before the base display arguments are returned.
            return base.OnDisplayed();
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            // The result stays -1 unless the edit-permissions button was pressed.
            return new PopupDismissedEventArgs(buttonPressed, editPermsButton);
        }

        protected override void OnInitializeFailed()
        {
            base.OnInitializeFailed ();
        }

        protected override void OnInitializeFinished(CheckableDictionary data)
        {
            // Without the button no press handler is attached, so only OnCancelClick can close the
            // popup.
            if (editPermsButton == null)
            {
                return;
            }
            UIEventListener.Get(editPermsButton).onPress += OnButtonClick;
        }
        protected override void OnDismissAction(GameObject button)
        {

        }

        private void OnButtonClick(GameObject button, bool isDown)
        {
            if (!this.PressInsideSelf(isDown))
            {
                return;
            }

            // The result is recorded before Dismiss, because OnDismissed reads it.
            buttonPressed = PermsButtonClicked;

            RegisterPopupOnAccept();

            if (buttonClicked != null)
            {
                buttonClicked();
            }

            Dismiss();
        }

        public void OnCancelClick()
        {
            // Only the close action is tracked here; the edit-permissions press is not tracked
            // through SendTrackRequest.
            SendTrackRequest(ContextualPopupActionClose);
            if (cancelClicked != null)
            {
                cancelClicked();
            }

            Dismiss();
        }

        protected void SendTrackRequest(string action)
        {
            // The counter and kingdom are recomputed on each call from the current
            // `originationLocation`.
            TrackFacebookPermissionsRequest trackFacebookPermissionsRequest =
                new TrackFacebookPermissionsRequest(
                    popupZtrackCounter,
                    popupZtrackKingdom,
                    action
                );

            trackFacebookPermissionsRequest.Send();
        }
    }
}
