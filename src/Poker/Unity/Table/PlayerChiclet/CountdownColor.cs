using System;
using UnityEngine;

namespace Wellezo.Poker.Unity.Table.PlayerChiclet
{
    /// <summary>
    /// This class is used to set the colors of the countdown texts
    /// </summary>
    [Serializable]
    public class CountdownColor
    {
        public float startShowingAtPercent;
        public float stopShowingAtPercent;
        public Color color;

        /// <summary>
        /// Indicates if the color is active for the provided percent
        /// </summary>
        /// <param name="percent">The percent the indicator shows for</param>
        /// <returns>Returns if the color is active</returns>
        public bool IsActiveForPercent(float percent)
        {
            // Both bounds are inclusive. With 0.25 to 0.5, both 0.25 and 0.5 are active, so two
            // entries that share a bound both match at that value.
            return percent >= this.startShowingAtPercent && percent <= stopShowingAtPercent;
        }
    }
}
