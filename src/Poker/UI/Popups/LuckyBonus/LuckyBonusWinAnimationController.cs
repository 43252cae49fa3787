/*
 * Shows spin winnings on two labels. OnSpinResult shows the pre-multiplier amount and, for normal
 * spins, a current-winnings caption and the multiplier. DisplayFinalResults adds actualWinnings to
 * a running total, shows it with a total-chips caption, then invokes the callback at once.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity;
using System;

namespace Wellezo.Poker.UI.Popups.LuckyBonus
{
    public class LuckyBonusWinAnimationController : Behavior
    {
        [SerializeField]
        [RequireField]
        protected UILabel chipsWonLabel;

        [RequireField]
        [SerializeField]
        protected UILabel winningsLabel;

        [RequireField]
        [SerializeField]
        protected LuckyBonusMultiplier multiplier;

        protected string winningsString;

        /// <summary>
        /// Nothing here assigns these; they must be filled in before OnSpinResult or
        /// DisplayFinalResults reads them.
        /// </summary>
        public long preMultipliedWinnings;
        public long actualWinnings;
        public int actualMultiplier = 1;

        protected long totalWinnings;

        public virtual void OnSpinResult(bool isMega)
        {
            winningsString = StringFormatUtility.FormatLongForDollarCurrency(preMultipliedWinnings, true);
            chipsWonLabel.text = winningsString;
            if (!isMega)
            {
                winningsLabel.text = "slots.current_winnings".ZLocalize();
                multiplier.ActivateMultiplier(actualMultiplier);
            }
        }

        public virtual void DisplayFinalResults(Action animationCompleteCallback)
        {
            // The total grows across calls on the same instance; for example, wins of 100 then 250
            // show 350.
            totalWinnings = actualWinnings + totalWinnings;
            winningsString = StringFormatUtility.FormatLongForDollarCurrency(totalWinnings, true);

            chipsWonLabel.text = winningsString;
            winningsLabel.text = "slots.total_chips".ZLocalize();

            animationCompleteCallback();
        }
    }
}
