/*
 * Shows a surprise briefcase reward popup from the "payload" sub-dictionary of its initialization
 * data. A valid payload shows the formatted reward amount. An invalid one shows an expired title
 * and a body built from an expiration-hours value. The milestone value records which case was
 * shown.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.UI.Messaging;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.Localization;

namespace Wellezo.Poker.UI.Popups {
    public class SurpriseBriefcasePopup : ZTrackMessagingPopup {
        private const string IsValidKey = "isValid";
        private const string AmountKey = "amount";
        private const string ExpirationHoursKey = "expirationHours";

        [RequireField]
        [SerializeField] private GameObject rewardValidRoot;
        [SerializeField, RequireField] private GameObject rewardInvalidRoot;
        [RequireField]
        [SerializeField] private UILabel rewardAmountLabel;

        [SerializeField] private string titleLocKey = "surpriseBriefcase.title";
        [SerializeField] private string titleExpiredLocKey = "surpriseBriefcase.title.expired";
        [SerializeField] private string bodyExpiredLocKey = "surpriseBriefcase.body.expired";

        /// <summary>
        /// The content is filled from the nested "payload" entry before the base handler runs, so
        /// the labels, visible roots and milestone are already set when base.OnInitializeFinished
        /// is called.
        /// </summary>
        protected override void OnInitializeFinished(CheckableDictionary dictionary) {
            CheckableDictionary payload = dictionary.GetDictionaryCheckable<CheckableDictionary>("payload");
            UpdateFromDictionary(payload);

            base.OnInitializeFinished(dictionary);
        }

        private void UpdateFromDictionary(CheckableDictionary dictionary) {
            // A missing "isValid" key counts as false, so the popup falls back to the expired
            // layout unless the payload explicitly marks it valid.
            bool isValid = dictionary.GetBool(IsValidKey, false);

            // Exactly one of the two roots is active at a time, because each takes the opposite
            // value of the same flag.
            rewardValidRoot.SetActive(isValid);
            rewardInvalidRoot.SetActive(!isValid);

            titleLabel.text = isValid ? titleLocKey.ZLocalize() : titleExpiredLocKey.ZLocalize();
            
            if (isValid) {
                long amount = dictionary.GetLong(AmountKey, 0);
                rewardAmountLabel.text = StringFormatUtility.FormatLongForDollarCurrency(amount);
            } else {
                // When the key is absent, 24 is passed as the format argument to the expired body
                // text, so for example the body is localized with 24 hours.
                int hours = dictionary.GetInt(ExpirationHoursKey, 24);
                bodyLabel.text = bodyExpiredLocKey.ZLocalize(hours);
            }

            // Records the outcome as a string, with "1" for a valid reward and "0" for an expired
            // one.
            milestone = isValid ? "1" : "0";
        }
    }
}
