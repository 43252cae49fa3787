/*
 * Copies buy page display settings out of one server dictionary into read-only properties. These
 * cover the titles, marketing images and texts for chips and gold, plus the trial pay banner flags
 * and locations. A missing key becomes an empty string or false.
 */
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Payments
{
    public class BuyPageDetails
    {
        private const string ChipTitleKey = "chip_title";
        private const string GoldTitleKey = "gold_title";
        private const string MarketingChipsTitleKey = "sandbox_title_chips";
        private const string MarketingGoldTitleKey = "sandbox_title_gold";
        private const string MarketingChipsImageKey = "sandbox_image_chips";
        private const string MarketingGoldImageKey = "sandbox_image_gold";
        private const string MarketingChipsTextKey = "marketing_text_chips";
        private const string MarketingGoldTextKey = "marketing_text_gold";
        private const string ChipsTrialPayBannerIsSetKey = "chip_trial_pay_banner_set";
        private const string GoldTrialPayBannerIsSetKey = "gold_trial_pay_banner_set";
        private const string ChipsTrialPayBannerLocationKey = "chip_trial_pay_banner";
        private const string GoldTrialPayBannerLocationKey = "gold_trial_pay";

        public BuyPageDetails(CheckableDictionary dictionary)
        {
            // With a null dictionary nothing is assigned. The string properties then keep their
            // null default rather than the empty string used for missing keys, so callers must
            // handle both.
            if (dictionary != null)
            {
                chipTitle = dictionary.GetString(ChipTitleKey, string.Empty);
                goldTitle = dictionary.GetString(GoldTitleKey, string.Empty);
                marketingChipsImageName = dictionary.GetString(MarketingChipsImageKey, string.Empty);
                marketingChipsTitle = dictionary.GetString(MarketingChipsTitleKey, string.Empty);
                marketingGoldImageName = dictionary.GetString(MarketingGoldImageKey, string.Empty);
                marketingGoldTitle = dictionary.GetString(MarketingGoldTitleKey, string.Empty);
                marketingGoldText = dictionary.GetString(MarketingGoldTextKey, string.Empty);
                marketingChipsText = dictionary.GetString(MarketingChipsTextKey, string.Empty);
                
                // An absent flag reads as false.
                chipsTrialPayBannerIsSet = dictionary.GetBool(ChipsTrialPayBannerIsSetKey, false);
                goldTrialPayBannerIsSet = dictionary.GetBool(GoldTrialPayBannerIsSetKey, false);
                chipsTrialPayBannerLocation = dictionary.GetString(ChipsTrialPayBannerLocationKey, string.Empty);
                goldTrialPayBannerLocation = dictionary.GetString(GoldTrialPayBannerLocationKey, string.Empty);
            }
        }

        public string chipTitle { get; private set; }
        public string goldTitle { get; private set; }
        
        public string marketingChipsImageName { get; private set; }
        public string marketingChipsTitle { get; private set; }
        
        public string marketingGoldImageName { get; private set; }
        public string marketingGoldTitle { get; private set; }

        public string marketingGoldText { get; private set; }
        public string marketingChipsText { get; private set; }
        
        public bool chipsTrialPayBannerIsSet { get; private set; }
        public bool goldTrialPayBannerIsSet { get; private set; }
        public string chipsTrialPayBannerLocation { get; private set; }
        public string goldTrialPayBannerLocation { get; private set; }
    }
}
