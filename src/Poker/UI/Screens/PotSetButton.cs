/*
 * A preset raise button that sizes a raise as a percentage of the pot, shows that amount, and on
 * press moves the bet slider to it and sends a tracking report. The amount and its slider position
 * are computed once in OnEnable from the current table. The button is enabled only when the amount
 * lies within the allowed raise limits. A negative potPercentage stands for all-in and uses the
 * table's maximum raise.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Player;
using Wellezo.Poker.Table;
using Wellezo.Poker.StatTracking;
using UnityEngine;

/// <summary>
/// Class to handle pot action passing on slider a potPercentage value when the button is pressed
/// </summary>
namespace Wellezo.Poker.UI.Screens
{
    public class PotSetButton : Behavior 
    {
        public PokerBetSlider slider;

        public UILabel amountLabel;

        public UIButton button;

        public SliderMinMaxLimits limits;

        /// <summary>
        /// Percentage of the pot to raise. A negative value selects the maximum raise and reports
        /// "all_in"; 100 or more reports "pot"; anything else reports "half_pot".
        /// </summary>
        public float potPercentage;

        /// <summary>
        /// Cached in OnEnable and applied on press, so the slider target reflects the table as it
        /// was when the button was enabled.
        /// </summary>
        private float sliderValue;

        #region MonoBehaviour functions

        private void OnEnable()
        {
            long raiseValue = GetRaiseValue();
            sliderValue = limits.GetSliderValueForRaise(raiseValue);
            string formattedAmount = StringFormatUtility.FormatLongForShortCurrency(raiseValue, true); 
            if (amountLabel != null)
            {
                amountLabel.text = formattedAmount;
            }

            if (button != null)
            {
                // Enabled only when minimum <= raise <= maximum.
                button.isEnabled = raiseValue >= limits.GetMinimumAllowedRaise() && !(raiseValue > limits.GetMaximumAllowedRaise());
            }
        }

        private void OnPress(bool isDown)
        {
            if (this.PressInsideSelf(isDown))
            {
                slider.SetScaledValue(sliderValue);
                LogPress();
            }
        }

        #endregion

        /// <summary>
        /// Gets the raise value.
        /// </summary>
        /// <returns>The raise value.</returns>
        private long GetRaiseValue()
        {
            // A missing table yields 0, which OnEnable still converts and checks against the
            // limits.
            PokerTableFeature feature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");

            if (feature == null || feature.table == null)
            {
                return 0;
            }

            PokerTableModel ptm = feature.table; 

            if (potPercentage < 0)
            {
                return (long) ptm.maximumRaise;
            }

            PlayerData player = ptm.UserPlayer;
            double raiseValue = 0;

            double potPercentDec = potPercentage/100d;
            // With no user player, the previous bet counts as 0.
            long previousBet = player == null ? 0 : player.lastBetActionAmount;
            // Example: potPercentage 50, potSize 1000, totalBetAndBlindPlayersInHand 200,
            // callAmount 100 and previousBet 50 give 0.5 × (1000 + 200 + 200 + 50) = 725. The cast
            // below truncates any fraction.
            raiseValue = potPercentDec * (ptm.potSize + ptm.totalBetAndBlindPlayersInHand + 2 * ptm.callAmount + previousBet);

            return (long) raiseValue;
        }

        private void LogPress()
        {
            // These stay null when any table, config or user player is missing, and they are
            // passed to the report that way.
            string bigBlind = null;
            string numberOfSeats = null;
            string bankroll = null;

            PokerTableFeature feature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");

            if (feature != null
                && feature.table != null
                && feature.table.config != null
                && feature.table.UserPlayer != null)
            {
                PokerTableModel ptm = feature.table;
                bigBlind = ptm.config.bigBlind.ToString();
                // Builds "seats-speed;shootoutRound", for example "6-fast;9" as a prefix followed
                // by the shootout round.
                numberOfSeats = string.Format("{0}-{1};{2}", ptm.config.numberOfSeats.ToString(), ptm.config.GetZTrackTableSpeed(), ptm.config.shootoutRound.ToString());
                bankroll = ptm.UserPlayer.bankroll.ToString();
            }

            (new Wellezo.Casino.Tracking.ZTrack.ZTrackReport())
                .Counter("table")
                .ValueStrict(bigBlind)                                                       // value: table_big blind
                .Kingdom("pre_action")                                                       // kingdom: pre_action
                .PhylumStrict(ZTrackUtil.CurrentGameMode())                                  // phylum: game_mode (from ZTrackUtil)
                .ClassStrict(numberOfSeats)                                                  // class: table_speed;table_size;shootout (like 6-fast;9;Shootout)
                .Family(ZTrackFamily())                                                      // family: Varies on pot size (all_in, pot, half_pot)
                .Genus("click")                                                              // genus: click
                .MilestoneStrict(bankroll)                                                   // milestone: Bankroll
                .Report();
        }

        private string ZTrackFamily()
        {
            if (potPercentage < 0)
            {
                return "all_in";
            }
            else if (potPercentage >= 100)
            {
                return "pot";
            }

            return "half_pot";
        }
    }
}
