/*
 * Implements a blocking terms-of-service update popup that stays up until the user confirms.
 * Initialization wires the confirm button's press handler and reads the terms version from the
 * payload. OnDestroy removes that handler again. Pressing confirm registers acceptance, reports
 * the version and dismisses. Opening the terms or privacy links and initialization failure are
 * reported under the same "TOS" counter.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI;
using UnityEngine;
using Wellezo.Poker.UI.Messaging;

namespace Wellezo.Poker.UI.Popups {
    public class TOSUpdatePopup : BaseMessagingPopup {
        private const string ZtrackCounterFlow = "TOS";
        private const string ZtrackKingdomView = "view";
        private const string ZtrackKingdomClick = "click";
        private const string ZtrackKingdomFail = "fail";

        private const string ZtrackFamilyTOS = "tos";
        private const string ZtrackFamilyPrivacy = "privacy";

        [SerializeField] private GameObject confirmButton = null;
        [SerializeField] private GameObject tosButton = null;
        [SerializeField] private GameObject privacyButton = null;

        protected const string PopupVersionKey = "popupVersion";

        /// <summary>
        /// Defaults to 0 and becomes the payload's version, or 1 when the key is absent, after a
        /// successful initialization.
        /// </summary>
        protected int tosVersion = 0;
        protected bool initialized = false;

        public override void OnDestroy() {
            base.OnDestroy();

            if (this.confirmButton == null) {
                return;
            }

            // Removes the handler added in OnInitializeFinished; the same null check guards both
            // the add and the remove.
            UIEventListener.Get(this.confirmButton).onPress -= this.OnConfirmPressed;
        }

        public override bool IsBlocking() {
            return true;
        }

        protected override void OnInitializeFailed() {
            base.OnInitializeFailed();

            ZTrackPhpWrapper.instance.AppendCounter(ZtrackCounterFlow, null, ZtrackKingdomFail, null, null, null);
        }

        /// <summary>
        /// The base handler is not called here. Without a confirm button the method returns before
        /// reading the version, so initialized stays false.
        /// </summary>
        protected override void OnInitializeFinished(CheckableDictionary data) {
            if (confirmButton == null) {
                return;
            }

            UIEventListener.Get(this.confirmButton).onPress += this.OnConfirmPressed;
            CheckableDictionary payload = data.GetDictionaryCheckable<JSONDictionary>(DataDictionaryKey);
            this.tosVersion = payload.GetInt(PopupVersionKey, 1);

            this.initialized = true;
        }

        protected override PopupDisplayedEventArgs OnDisplayed() {
            ZTrackPhpWrapper.instance.AppendCounter(ZtrackCounterFlow, null, ZtrackKingdomView, null, null, null);

            return base.OnDisplayed();
        }

        /// <summary>
        /// Left with an empty body, so dismiss actions do nothing for this popup and only the
        /// confirm button can close it.
        /// </summary>
        protected override void OnDismissAction(GameObject button) {

        }

        protected override void OnGoToDestinationAction(GameObject button, string destination) {
            base.OnGoToDestinationAction(button, destination);
            // Tracking is skipped when any of these is missing, but the base navigation above has
            // already run.
            if (string.IsNullOrEmpty(destination) || button == null || tosButton == null || privacyButton == null) {
                API.Log.Warning("TOSUpdatePopup.OnGoToDestinationAction: invalid parameters!");
                return;
            }

            // The destination string becomes the family, and the genus names which link was used.
            // A button other than the terms or privacy button leaves the genus null.
            string family = destination;
            string genus = null;
            if (button == tosButton) {
                genus = ZtrackFamilyTOS;
            } else if (button == privacyButton) {
                genus = ZtrackFamilyPrivacy;
            }
            ZTrackPhpWrapper.instance.AppendCounter(ZtrackCounterFlow, null, ZtrackKingdomClick, family, null, genus);
        }

        private void OnConfirmPressed (GameObject button, bool isDown) {
            // Acts on release only, so one tap runs the accept path once rather than on both press
            // and release.
            if (isDown) {
                return;
            }

            this.RegisterPopupOnAccept();

            // Reports the accepted terms version as the family, for example "3" for a payload with
            // popupVersion 3.
            ZTrackPhpWrapper.instance.AppendCounter(ZtrackCounterFlow, null, ZtrackKingdomClick, this.tosVersion.ToString(), null, null);

            this.Dismiss();
        }
    }
}
