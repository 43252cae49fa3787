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
    /// This class calculates the snapped value of the slider if applicable.
    /// Utilizes a snap range to attempt to locate a value within the range of a snap zone.
    /// if a value is not within range of a snap zone it will order the slider to not be snapped at
    /// all.
    /// </summary>
    public class SliderSnapIncrementer : Wellezo.Casino.Unity.Behavior
    {
        /// <summary>
        /// The internal maximum slider value
        /// </summary>
        public const float MaxSliderValue = 1f;
        /// <summary>
        /// Min value for which the slider will provide raise deductions
        /// </summary>
        public const float MinSliderValue = 0f;
        
        /// <summary>
        /// how many increments may the game hash out where the snapping of the slider will snap to.
        /// Specifying zero as on inspector will order the slider to no provide slider snapping at all.
        /// </summary>
        public int numberOfSnaps;

        /// <summary>
        /// Determines in a percentage how close a value around a snap increment may be in order
        /// to be allowed to be snapped to that value.  ie 10 with 0.5 would be 5% or 0.45 between
        /// each snap increment
        /// </summary>
        public float snapRange;

        /// <summary>
        /// Determines the distance between each snap index if applicable
        /// </summary>
        private float distanceBetweenSnaps;

        /// <summary>
        /// Determines the distance between a snap index in which a value would be allowed to snap
        /// zero over zero if not applicable according to snap rules.
        /// </summary>
        private float snapZoneSize;

        /// <summary>
        /// Determines whether the snapper is initialized and the begin function has completed
        /// its internal calculations
        /// </summary>
        private bool isInitialized;

        public bool shouldSnapToScaledValue = true;

        #region SettingsToggle
        /// <summary>
        /// Returns false if the snapping incrementer is disabled
        /// </summary>
        /// <value>
        /// A <see cref="System.Boolean"/> if false means that the slider will not provide particular snapping values at all
        /// </value>
        private bool isSnappingEnabled
        {
            get
            {
                // Zero or a negative count disables snapping, and values then pass through
                // unchanged.
                return numberOfSnaps > 0;
            }
        }
        #endregion // SettingsToggle

        /// <summary>
        /// Runs through calculations as to where each value will snap to the designated number of 
        /// snaps between the minimum and maximum slider values.
        /// </summary>
        private void Awake()
        {
            if(isSnappingEnabled)
            {
                // Example: 10 snaps with snapRange 0.5 give snap points every 0.1 and a zone of
                // 0.025 on each side, 5% of the track in total.
                distanceBetweenSnaps = 1f/numberOfSnaps;
                
                snapZoneSize = distanceBetweenSnaps * snapRange * 0.5f;
            }
            
            // Set even when snapping is off; isSnappingEnabled still guards GetSnappedValue.
            isInitialized = true;
        }
        
        /// <summary>
        /// Returns the snapped value of the slider determined by the raw value.
        /// </summary>
        /// <param name="rawValue">
        /// A <see cref="System.Single"/> a value in the slider between 0 and 1 that needs to be
        /// returned in a snapped value.
        /// </param>
        /// <returns>
        /// A <see cref="System.Single"/> which is either the snapped value if it is within the snap zone,
        /// or the same raw value that went in should it not have met the snap setting criteria.
        /// Could also return the snapped value at zero or one.
        /// </returns>
        public float GetSnappedValue(float rawValue)
        {
            if(isSnappingEnabled && isInitialized)
            {
                //Test if value should be provided as the extremes
                if(ShouldValueBeSnapped(rawValue, MinSliderValue))
                {
                    return MinSliderValue;
                }
                else if(ShouldValueBeSnapped(rawValue, MaxSliderValue))
                {
                    return MaxSliderValue;
                }
                
                // Largest snap point not above rawValue. Example: 0.38 gives 0.3, and the loop
                // then tests 0.3 and 0.4. 0.4 is 0.02 away, inside 0.025, so 0.38 snaps to 0.4.
                // 0.35 is outside both zones and returns as is.
                float firstSnapOfRange = rawValue - rawValue%distanceBetweenSnaps;
                
                for(float snapTestValue = firstSnapOfRange; snapTestValue <= rawValue + distanceBetweenSnaps; snapTestValue += distanceBetweenSnaps)
                {
                    if(ShouldValueBeSnapped(rawValue, snapTestValue))
                    {
                        return snapTestValue;
                    }
                }
            }
            
            return rawValue;
        }
        
        /// <summary>
        /// Evaluates whether the value provided should be snapped at the provided snap value.  If the snap value
        /// is not within the provided snap zone, the func will return as though the value isn't to be snapped at all.
        /// </summary>
        /// <param name="rawValue">
        /// A <see cref="System.Single"/>
        /// </param>
        /// <param name="snapPoint">
        /// A <see cref="System.Single"/>
        /// </param>
        /// <returns>
        /// A <see cref="System.Boolean"/>
        /// </returns>
        private bool ShouldValueBeSnapped(float rawValue, float snapPoint)
        {
            // A value exactly on the zone edge still snaps.
            float absoluteValueDifference = rawValue - snapPoint;
            
            return Mathf.Abs(absoluteValueDifference) <= snapZoneSize;
        }
    }
}
