/*
 * Shows the reward or expiry message for an incentivized push notification, with chip or gold
 * artwork and text. Once the base class finishes initializing, the nested "payload" dictionary is
 * read for currency, expired flag and amount, and the two labels and two images are set from those
 * three values.
 */
namespace Wellezo.Poker.UI.Popups
{
    using Wellezo.Casino;
    using Wellezo.Casino.Unity;
    using Wellezo.Casino.Utility;
    using Wellezo.Casino.Unity.UI.Popups;
    using Wellezo.Poker.UI.Messaging;
    using UnityEngine;
    using System;

    public class IncentivizedPNPopup : ZTrackMessagingPopup
    {
        /// <summary>
        /// Field names read from the payload. ChipsKey is also the currency fallback and the only
        /// value that marks a chip reward.
        /// </summary>
        private const string AmountKey = "amount";
        private const string CurrencyKey = "currency";
        private const string ExpiredKey = "expired";
        private const string ChipsKey = "chips";
        private const string GoldKey = "gold";


        [RequireField]
        [SerializeField]
        private GameObject chipsImage;

        [SerializeField]
        [RequireField]
        private GameObject goldImage;

        // Localization keys

        [SerializeField]
        private string chipRewardTitleLocKey = "incentivizedPN.chipReward.popup.title";

        [SerializeField]
        private string chipRewardBodyLocKey = "incentivizedPN.chipReward.popup.body";

        [SerializeField]
        private string chipExpiredTitleLocKey = "incentivizedPN.chipExpired.popup.title";

        [SerializeField]
        private string chipExpiredBodyLocKey = "incentivizedPN.chipExpired.popup.body";


        [SerializeField]
        private string goldRewardTitleLocKey = "incentivizedPN.goldReward.popup.title";

        [SerializeField]
        private string goldRewardBodyLocKey = "incentivizedPN.goldReward.popup.body";

        [SerializeField]
        private string goldExpiredTitleLocKey = "incentivizedPN.goldExpired.popup.title";

        [SerializeField]
        private string goldExpiredBodyLocKey = "incentivizedPN.goldExpired.popup.body";

        protected override void OnInitializeFinished(CheckableDictionary dictionary)
        {
            base.OnInitializeFinished(dictionary);
            // The base call runs first. Only the nested payload, not the top-level dictionary,
            // carries the reward fields.
            CheckableDictionary payload = dictionary.GetDictionaryCheckable<CheckableDictionary>("payload");
            this.UpdateFromDictionary(payload);
        }

        private void UpdateFromDictionary(CheckableDictionary dictionary) {

            // Get currency type
            bool isChipReward = false;
            // A missing currency falls back to chips. Any other value, including an empty string,
            // leaves isChipReward false, so the popup shows gold.
            string currency = dictionary.GetString(CurrencyKey, ChipsKey);

            if(!string.IsNullOrEmpty(currency)) {
                isChipReward = ChipsKey.Equals(currency);
            }

            bool expired = dictionary.GetBool(ExpiredKey, false);

            long amount = dictionary.GetLong(AmountKey, 0L);

            // Exactly one of the two images is active. For example, currency "gold" hides
            // chipsImage and shows goldImage.
            this.chipsImage.SetActive(isChipReward);
            this.goldImage.SetActive(!isChipReward);

            if (isChipReward) {
                this.titleLabel.text = expired ? chipExpiredTitleLocKey.ZLocalize() : chipRewardTitleLocKey.ZLocalize();
                // Only the unexpired body receives the amount. Chips are formatted as dollar
                // currency, while the gold branch passes the raw long; an absent amount shows as
                // 0.
                this.bodyLabel.text = expired ? chipExpiredBodyLocKey.ZLocalize() : chipRewardBodyLocKey.ZLocalize(StringFormatUtility.FormatLongForDollarCurrency(amount));
            }
            else {
                this.titleLabel.text = expired ? goldExpiredTitleLocKey.ZLocalize() : goldRewardTitleLocKey.ZLocalize();
                this.bodyLabel.text = expired ? goldExpiredBodyLocKey.ZLocalize() : goldRewardBodyLocKey.ZLocalize(amount);
            }

        }

    }
}
