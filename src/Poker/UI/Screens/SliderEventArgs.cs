using System;

namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// Event data carrying the position of a slider
    /// </summary>
    public class SliderEventArgs : EventArgs
    {
        /// <summary>
        /// Slider position as set by the sender. No range is enforced here.
        /// </summary>
        public float sliderPosition;
    }
}
