using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.UI
{
    /// <summary>
    /// One slot of the league career badge case: the badge of one tier with the number of weeks
    /// the player finished in it. A tier never reached shows its badge dimmed; the highest tier
    /// reached is highlighted.
    /// </summary>
    public class BadgeCaseItem : Behavior
    {
        /// <summary>
        /// The tier this slot shows, as an index into the tier counts.
        /// </summary>
        [SerializeField]
        private int tierIndex;

        [SerializeField, RequireField]
        private UILabel countLabel;

        [SerializeField, RequireField]
        private UIWidget badge;

        [SerializeField]
        private GameObject highestTierHighlight;

        [SerializeField]
        private float unreachedAlpha = 0.4f;

        /// <summary>
        /// tierCounts holds, per tier index, the weeks spent in that tier; highestTierIndex is the
        /// best tier with a count above zero.
        /// </summary>
        public void UpdateBadgeCount(CheckableList tierCounts, int highestTierIndex)
        {
            int count = 0;
            if (tierCounts != null && tierIndex >= 0 && tierIndex < tierCounts.Count)
            {
                count = tierCounts.GetInt(tierIndex, 0);
            }

            countLabel.text = count.ToString();
            badge.alpha = count > 0 ? 1f : unreachedAlpha;

            if (highestTierHighlight != null)
            {
                highestTierHighlight.SetActive(count > 0 && tierIndex == highestTierIndex);
            }
        }
    }
}
