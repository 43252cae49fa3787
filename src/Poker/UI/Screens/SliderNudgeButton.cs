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
    /// A + or - button for a raise slider.  Nudges the raise according to its weighted settings
    /// </summary>
    public class SliderNudgeButton : Wellezo.Casino.Unity.Behavior
    {
        /// <summary>
        /// The Nudgable slider to base calculations on
        /// </summary>
        public PokerBetSlider slider;
        
        /// <summary>
        /// The slider Definitions on the available raise values
        /// </summary>
        public SliderMinMaxLimits limits;
        
        /// <summary>
        /// A positive or negative value indicating a big blind port in which to nudge the raise slider.
        /// Plus Button should be positive, minus buttons negative digit.
        /// Take care not to move the raise out of its displayed boundary values.
        /// </summary>
        public int nudgeAmount;
        
        /// <summary>
        /// The UIButton script that will be disabled should the nudge button
        /// be unavailable to nudge.
        /// </summary>
        public UIButton buttonScript;
        
        /// <summary>
        /// The UISprite Scripts to adjust to a different alpha value on button disabling
        /// </summary>
        public UISprite[] buttonSprites;

        /// <summary>
        /// the disabled alpha value 0 to 1 transparency
        /// </summary>
        public float disabledAlpha;
        
        /// <summary>
        /// Cached so the button and sprites are touched only when availability flips.
        /// </summary>
        private bool isButtonEnabled = true;

        #region unity methods
        
        /// <summary>
        /// Registers the event callback with the slider.  Asserts incorrect setup for NGUI object values.
        /// </summary>
        public void Awake()
        {
            Behavior.AssertTrue(buttonScript != null, "this.buttonScript was null", "slider", "BetSlider", "table");
            
            Behavior.AssertTrue(slider != null, "this.slider was null", "slider", "BetSlider", "table");
            
            Behavior.AssertTrue(limits != null, "this.limits was null", "slider", "BetSlider", "table");
            
            // A zero step would never move the slider.
            Behavior.AssertTrue(nudgeAmount != 0, "nudgeAmount was null", "slider", "BetSlider", "table");
            
            // Register the End of Drag Callbacks
            slider.OnScaledValueChanged += OnSliderChange;
            
            //Sets the Slider in the correct place.
            OnSliderChange(slider.scaledValue);
        
        }
        
        /// <summary>
        /// Unsubscribes so the slider stops calling into a destroyed button.
        /// </summary>
        public void OnDestroy()
        {
            
            // Unregister the End of Drag Callbacks
            slider.OnScaledValueChanged -= OnSliderChange;
        
            
        }
        
        /// <summary>
        /// Nudge the slider to the designated 
        /// </summary>
        public void OnPress(bool isDown)
        {            
            if(this.PressInsideSelf(isDown))
            {
                // Round trip through chips: the current raise plus nudgeAmount big blinds, mapped
                // back to a slider value. Example: range 200..1000, big blind 100 and nudge -2 at
                // 600 give 400, which is slider 0.25. GetSliderValueForRaise clamps, so steps past
                // an end pin there.
                long currentRaise = limits.GetRaiseForSliderValue(slider.scaledValue);
                
                long raiseIncrement = limits.GetRaiseIncrementAmount() * nudgeAmount;
                
                slider.SetScaledValue(limits.GetSliderValueForRaise(currentRaise + raiseIncrement));
            }
        }
        #endregion // unity methods
        
        /// <summary>
        /// this is to prevent the button from being pressed should the slider
        /// be pressed to the sides in which it cannot proceed to spin.
        /// </summary>
        /// <param name="newValue">
        /// A <see cref="System.Single"/>
        /// </param>
        public void OnSliderChange(float newValue)
        {
            // Minus turns off at the bottom of the slider scale. Plus turns off at the allowed
            // maximum, which for ChipStackRestrictMaximumBet is below the slider top.
            bool shouldDisableButton = false;
            // Compared in chips, not as a slider position.
            float sliderValueProspect = limits.GetRaiseForSliderValue(newValue);

            // appropriate chip value no need for det.
            if(nudgeAmount < 0 && sliderValueProspect <= limits.GetMinimumRaiseAmountOnSlider())
            {
                shouldDisableButton = true;
            }
                
            else if(nudgeAmount > 0 && sliderValueProspect >= limits.GetMaximumAllowedRaise())
            {
                shouldDisableButton = true;
            }
            
            if(shouldDisableButton)
            {
                // Only transitions touch NGUI; repeated changes in the same state do nothing.
                if(isButtonEnabled)
                {
                    isButtonEnabled = false;
                    
                    buttonScript.isEnabled = false;
                    
                    foreach(UISprite sprite in buttonSprites)
                    {
                        sprite.alpha = disabledAlpha;
                    }
                }
            }
            else if(!isButtonEnabled)
            {
                isButtonEnabled = true;
                
                buttonScript.isEnabled = true;
                
                foreach(UISprite sprite in buttonSprites)
                {
                    sprite.alpha = 1f;
                }
            }
        }
    }
}
