using System;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.Table;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// Maximum options for a Betting Slider. Relates raw values on a slider to a given minimum data point
    /// </summary>
    public class SliderMinMaxLimits : Wellezo.Casino.Unity.Behavior
    {
        /// <summary>
        /// Maximum Data values allowed on this setting
        /// </summary>
        const float MaximumSliderValue = 1f;
        
        /// <summary>
        /// Minimum Data values allowed on this setting
        /// </summary>
        const float MinimumSliderValue = 0f;

        /// <summary>
        /// The slider in which this object evaluates
        /// </summary>
        public UISlider slider;

        /// <summary>
        /// Minimum Possible raise setting available on this slider
        /// </summary>
        public MinimumOptions sliderMinimumSetting;
        
        
        /// <summary>
        /// Maximum Possible raise setting available on this slider
        /// </summary>
        public MaximumOptions sliderMaximumSetting;
        
        /// <summary>
        /// Set in Start, so it reads false during other components' Awake and until this
        /// component's first frame.
        /// </summary>
        public bool isInitialized { get; private set; }
        public void Start()
        {
            isInitialized = true;
        }

        
        /// <summary>
        /// Gets the raise increment amount as defined by the Big Blind on this table
        /// </summary>
        public long GetRaiseIncrementAmount()
        {
            PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            Behavior.AssertTrue(tableFeature != null, "Failed to get loaded feature PokerTableFeature", "PokerTable", "table", "feature");
            
            // One nudge step is one big blind.
            return tableFeature.table.config.bigBlind;
        }
        
        /// <summary>
        /// Gets the whole tables available amount of chips.
        /// Either all the chips on the table, or all the chips the player has
        /// depending on the user's current seat availability 
        /// </summary>
        /// <returns>
        /// A <see cref="System.Int64"/> of all the chips available on the table
        /// </returns>
        public long GetTableStackAmount()
        {
            PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            Behavior.AssertTrue(tableFeature != null, "Failed to get loaded feature PokerTableFeature", "PokerTable", "table", "feature");
            
            // The user's reach this round is the remaining stack plus what is already in as bet
            // and blind. Example: a stack of 900 with a bet of 100 gives 1000. An unseated user
            // gives 0.
            if(tableFeature.table.UserPlayer != null)
                return tableFeature.table.UserPlayer.tableStack + tableFeature.table.UserPlayer.betAndBlind;
            else
                return 0;
        }
        
        /// <summary>
        /// Relates the raw data value to a raise according to the Min Max properties. All other
        /// calculations correlating the raw slider value to the raise value should use this calculation
        /// </summary>
        /// <param name="sliderValue">
        /// A <see cref="System.Single"/> The raw value of the slider as determined 
        /// on the Slider Property from the unity editor
        /// </param>
        /// <returns>
        /// A <see cref="System.Int64"/> The value the slider represents in chips.
        /// </returns>
        public long GetRaiseForSliderValue(float sliderValue)
        {
            long minimumRaiseValue = GetMinimumRaiseAmountOnSlider();
            
            long maximumRaiseValue = GetMaximumRaiseAmountOnSlider();
            
            // Linear map from [0,1] to [min,max]. Example: min 200, max 1000 and slider 0.5 give
            // 200 + 800 * 0.5 = 600. Math.Round rounds halves to even, so 2.5 becomes 2.
            long nonTruncatedRaiseAmount = (long)System.Math.Round((((float)(maximumRaiseValue-minimumRaiseValue))*sliderValue)+(float)minimumRaiseValue);
            
            // The math runs in float, which holds whole numbers exactly only up to 16,777,216. The
            // ends are therefore pinned to the exact limits instead of trusting the product.
            if(sliderValue == (float)MaximumSliderValue)
                nonTruncatedRaiseAmount = maximumRaiseValue;
            else if(sliderValue == (float)MinimumSliderValue)
                nonTruncatedRaiseAmount = minimumRaiseValue;
            // Never returns a negative amount.
            return System.Math.Max(nonTruncatedRaiseAmount, 0); 
        }
        
        /// <summary>
        /// Gets the value the slider shows according to current min and max settings.
        /// Should provide the exact opposite result to the calculation in GetRaiseFromSliderValue response
        /// </summary>
        /// <param name="raiseValue">
        /// A <see cref="System.Int64"/> Value of wager amount to show the ui slider
        /// </param>
        /// <returns>
        /// A <see cref="System.Single"/> The raw value in which the slider would use for that wager size.
        /// </returns>
        public float GetSliderValueForRaise(long raiseValue)
        {
            long minimumRaiseAmountValue = GetMinimumRaiseAmountOnSlider();
            long maximumRaiseAmount = GetMaximumRaiseAmountOnSlider();

            // Fallback when the range is empty or inverted. A max of 0 gives 0 and any max of 1 or
            // more gives 1, so a zero stack sits at the bottom and a fixed raise at the top.
            double unconstrainedSliderValue = System.Math.Min((float)maximumRaiseAmount, (float)MaximumSliderValue);
            
            if(maximumRaiseAmount > minimumRaiseAmountValue)
            {
                // Inverse of GetRaiseForSliderValue. Example: 600 in 200..1000 gives 400 / 800 =
                // 0.5. The double cast avoids integer division.
                unconstrainedSliderValue = (raiseValue - minimumRaiseAmountValue)/(double)(maximumRaiseAmount-minimumRaiseAmountValue);
            }
            
            // Clamps into [0,1], so raises outside the range pin to an end. Example: 1200 in
            // 200..1000 gives 1.
            float greaterThanMinimumSliderValue = System.Math.Max((float)unconstrainedSliderValue, (float)MinimumSliderValue);
            
            return System.Math.Min(greaterThanMinimumSliderValue, (float)MaximumSliderValue);
        }
        
        /// <summary>
        /// Gets the maximum raise amount on slider according to min max data settings.
        /// </summary>
        /// <returns>
        /// A <see cref="System.Int64"/> Value of the maximum raise amount according to the min max settings on the slider.
        /// Can be drastically different than the maximum allowed raise.
        /// </returns>
        public long GetMaximumRaiseAmountOnSlider()
        {
            // Top of the slider scale. Both chip stack options span the whole reach, while
            // MaximumBetOnly spans only the table maximum. The enums start at 1, so an unset field
            // (0) lands in default and yields 0.
            switch(sliderMaximumSetting)
            {
                case MaximumOptions.ChipStackOnly:
                    return GetTableStackAmount();
                case MaximumOptions.ChipStackRestrictMaximumBet:
                    return GetTableStackAmount();
                case MaximumOptions.MaximumBetOnly:
                    return GetMaximumTableRaiseAmount();
                default:
                    Singleton<Log>.instance.Warning("Unhandled Slider Maximum Setting={0}", sliderMaximumSetting);
                    break;
            }
            
            return 0;
        }
        
        /// <summary>
        /// Gets the maximum allowed raise according to current min & max settings.
        /// Relates to what the slider shows after all settings are applied
        /// </summary>
        /// <returns>
        /// A <see cref="System.Int64"/> Value of the maximum raise amount according to the min max settings on the slider.
        /// Can be drastically different than the maximum allowed raise in its relation value to the relavent object.
        /// </returns>
        public long GetMaximumAllowedRaise()
        {
            // Highest raise the user may actually pick. It differs from
            // GetMaximumRaiseAmountOnSlider only for ChipStackRestrictMaximumBet, where the slider
            // spans the stack but the pick stops at the table maximum.
            switch(sliderMaximumSetting)
            {
                case MaximumOptions.ChipStackOnly:
                    return GetTableStackAmount();
                case MaximumOptions.ChipStackRestrictMaximumBet:
                    return GetMaximumTableRaiseAmount();
                case MaximumOptions.MaximumBetOnly:
                    return GetMaximumTableRaiseAmount();
                default:
                    Singleton<Log>.instance.Warning("Unhandled Slider Maximum Setting={0}", sliderMaximumSetting);
                    break;
            }
            
            return 0;
        }
        
        /// <summary>
        /// Gets the maximum raise amount permitted on the table.
        /// </summary>
        /// <returns>
        /// A <see cref="System.Int64"/> holding the maximum amount of raise permissible on the table, typically a few big blinds
        /// which starts off as a larger value, decreases as the blinds reach their maximum values.
        /// </returns>
        public long GetMaximumTableRaiseAmount()
        {
            PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            Behavior.AssertTrue(tableFeature != null, "Failed to get loaded feature PokerTableFeature", "PokerTable", "table", "feature");
            
            long maximumTableRaise = tableFeature.table.maximumRaise;
            // A table maximum of 0 means no limit, so the user's reach is used.
            return (maximumTableRaise == 0) ? GetTableStackAmount() : maximumTableRaise;
        }
        
        /// <summary>
        /// Gets the minimum raise amount on slider according to raw min max settings
        /// </summary>
        /// <returns>
        /// A <see cref="System.Int64"/> Value of the maximum raise amount according to the min on the slider.
        /// Can be drastically different than the maximum allowed raise
        /// </returns>
        public long GetMinimumRaiseAmountOnSlider()
        {
            // Bottom of the slider scale. ZeroRestrictMinimumBet starts the scale at 0 even though
            // GetMinimumAllowedRaise still reports the table minimum. An unset field (0) gives 0
            // with a warning.
            switch(sliderMinimumSetting)
            {
                case MinimumOptions.ZeroRestrictMinimumBet:
                    return 0;
                case MinimumOptions.MininumBetOnly:
                    return GetMinimumTableRaiseAmount();
                default:
                    Singleton<Log>.instance.Warning("Unhandled Slider Minimum Setting={0}", sliderMinimumSetting);
                    break;
            }
            
            return 0;
        }
        
        /// <summary>
        /// Gets the minimum allowed raise according to current min & max settings.
        /// Relates to what the slider shows after all settings are applied
        /// </summary>
        /// <returns>
        /// A <see cref="System.Int64"/> Value of the minimum raise amount according to the min and max settings on the data slider.
        /// Can be drastically different than the maximum allowed raise in its relation value to the relavent object.
        /// </returns>
        public long GetMinimumAllowedRaise()
        {
            // Both options allow at least the table minimum; only the slider scale differs.
            switch(sliderMinimumSetting)
            {
                case MinimumOptions.ZeroRestrictMinimumBet:
                    return GetMinimumTableRaiseAmount();
                case MinimumOptions.MininumBetOnly:
                    return GetMinimumTableRaiseAmount();
                default:
                    Singleton<Log>.instance.Warning("Unhandled Slider Minimum Setting={0}", sliderMinimumSetting);
                    break;
            }
            
            return 0;
        }
        
        /// <summary>
        /// Gets the minimum raise amount permitted on the table.
        /// </summary>
        /// <returns>
        /// A <see cref="System.Int64"/> holding the minimum amount of raise permissible on the table, typically a few big blind
        /// </returns>
        public long GetMinimumTableRaiseAmount()
        {
            PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            Behavior.AssertTrue(tableFeature != null, "Failed to get loaded feature PokerTableFeature", "PokerTable", "table", "feature");
            
            long minimumTableRaise = tableFeature.table.minimumRaise;
            // The minimum is never below one big blind. Example: a table minimum of 50 with a big
            // blind of 100 gives 100.
            return Math.Max(minimumTableRaise, GetRaiseIncrementAmount());
        }
        #region Minimum Options
        /// <summary>
        /// The available options for the minimum raise settings
        /// </summary>
        public enum MinimumOptions
        {
            /// <summary>
            /// Zero Restricted Minimum: Will always provide a minimum raise amount of zero despite any table minimum settings
            /// There will be a moment in the slider animation when the raise value would be provided as zero when the user taps the minus button.
            /// </summary>
            ZeroRestrictMinimumBet = 1,
            
            /// <summary>
            /// Minimum Raise Only: Relates the Slider's 0 to 1 (Minimum to Maximum) values to the exact table defined minimum raise cost.
            /// The minimum raise will always be the value returned by this slider.
            /// </summary>
            MininumBetOnly = 2,
            
        }
        #endregion // Minimum Options
        
        #region Maximum Options
        /// <summary>
        /// The available options for the maximum raise settings.
        /// </summary>
        public enum MaximumOptions
        {
            /// <summary>
            /// Chip Stack Only: the calculation to get the raise amount per slider percentage
            /// is based according to the entire chip stack regardless of maximum raise amounts.
            /// Should an acceptable raise come to pass that is greater than the allowable maximum, it should
            /// be restricted down to the maximum amount.
            /// </summary>
            ChipStackOnly = 1,
            
            /// <summary>
            /// Chip Stack: the calculation to get the raise amount is based according to the 
            /// entire chip stack regardless of maximum raise amounts.
            /// Should an acceptable raise amount come to pass as greater than the table defined maximum,
            /// it should be restricted down to the maximum raise amount.
            /// </summary>
            ChipStackRestrictMaximumBet = 2,
            
            /// <summary>
            /// Maximum Bet raise amount limited: the calculation to get the raise amount is 
            /// based on the table defined maximum raise amount.  The table maximum is always less than
            /// the whole chip stack.  Max setting of this will still interpret the whole chip stack 
            /// slider as 100% of the available chips.
            /// </summary>
            MaximumBetOnly = 3,
            
        }
        #endregion // Maximum Options 
    }
}
