/*
 * Paytable popup that titles itself for normal or mega mode and, as a localization data source,
 * turns payout keys into amounts from the lucky bonus feature. isMegaLuckyBonus must be set before
 * Start for the title to match. Start also caches the feature that GetLocalizedTextFromKey depends
 * on.
 */
using UnityEngine;
using Wellezo.Casino.Unity.Localization;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino;
using Wellezo.Casino.Localization;
using Wellezo.Poker.Features.LuckyBonus;

namespace Wellezo.Poker.UI.Popups
{
    /// <summary>
    /// Lucky Bonus Paytable popup that displays all of the paytables associated with lucky bonus.
    /// </summary>
    public class LuckyBonusPaytable : Popup, ILocalizeDataSource
    {
        private const string LuckyBonusPayTableTitleKey = "slots.payout.main_title";
        private const string MegaLuckyBonusPayTableTitleKey = "slots.payout.mega_lucky_bonus";
        private LuckyBonusFeature luckyBonusFeature;

        [HideInInspector]
        public int goldAmountSelected;
        
        [HideInInspector]
        public bool isMegaLuckyBonus;

        public override void Start()
        {
            base.Start();
            titleLabel.text = (isMegaLuckyBonus) ? Manager.instance.Localize(MegaLuckyBonusPayTableTitleKey) : Manager.instance.Localize(LuckyBonusPayTableTitleKey);
            luckyBonusFeature = CasinoApp.instance.features.GetCached<LuckyBonusFeature>("LuckyBonus");
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return PopupDismissedEventArgs.EmptyInstance;
        }

        public string GetLocalizedTextFromKey(string key)
        {
            // A key without "payout" comes back unchanged, and so does any key read before Start
            // has cached the feature.
            if (luckyBonusFeature != null && key.Contains("payout"))
            {
                string[] keyComponents = key.Split('.');
                if (keyComponents.Length >= 2)
                {
                    // The second dot-separated part is a 1-based table number, so key payout.3
                    // gives index 2. A non-numeric part makes Convert.ToInt32 throw.
                    int tableIndex = System.Convert.ToInt32(keyComponents[1]) - 1;
                    return luckyBonusFeature.GetPayoutAmountStringAtIndex(tableIndex, goldAmountSelected, isMegaLuckyBonus);
                }
            }
            return key;
        }
    }
}
