/*
 * One wheel wedge that holds its size, center angle and multiplier as an integer percent, keeps
 * its label in step, and plays its win animation when selected. Awake sets 30 degrees and 100
 * percent, and WheelView's SetWheelWedgeValues overwrites them.
 */
using System;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using UnityEngine;

namespace Wellezo.Poker.UI.Popups.SpinToWin
{
    public class WheelWedge : Behavior
    {
        private const float DefaultSize = 30f;
        private const uint DefaultPercentageMultiplier = 100;

        /// <summary>
        /// Stays 0 until SetWheelWedgeValues runs, since Awake does not set it.
        /// </summary>
        public float centerAngle{ get; private set; }

        public float sizeInDegrees { get; private set; }

        [SerializeField]
        [RequireField]
        private UILabel multiplierLabel;

        [RequireField]
        [SerializeField]
        private UnityEngine.Animation winAnimation;

        private uint multiplierValueAsPercent;

        private void Awake()
        {
            sizeInDegrees = DefaultSize;
            multiplierValueAsPercent = DefaultPercentageMultiplier;
            SetMultiplierLabel();
        }

        public void SetWheelWedgeValues(float multiplierValue, float sizeInDegrees, float centerPointInDegrees)
        {
            // Convert.ToUInt32 rounds to the nearest whole number, so a factor of 1.5 becomes 150.
            // A negative product throws OverflowException.
            multiplierValueAsPercent = Convert.ToUInt32(multiplierValue * 100f);
            this.sizeInDegrees = sizeInDegrees;
            centerAngle = centerPointInDegrees;

            SetMultiplierLabel();
        }

        private void SetMultiplierLabel()
        {
            multiplierLabel.text = SpinToWinPopup.MultiplierPercentageLocKey.ZLocalize(multiplierValueAsPercent);
        }

        public void AnimateSelection()
        {
            winAnimation.Play();
        }

        /// <summary>
        /// Returns the percent, such as 150, not the factor.
        /// </summary>
        public uint GetMultiplierValue()
        {
            return multiplierValueAsPercent;
        }
    }
}
