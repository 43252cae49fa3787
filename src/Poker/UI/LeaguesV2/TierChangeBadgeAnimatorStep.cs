namespace Wellezo.Poker.UI.LeaguesV2
{
    /// <summary>
    /// One tier the badge animation passes through: the tier's sprite name and its display name.
    /// </summary>
    public class TierChangeBadgeAnimatorStep
    {
        public TierChangeBadgeAnimatorStep(string tierName, string tierDisplayName)
        {
            this.tierName = tierName;
            this.tierDisplayName = tierDisplayName;
        }

        public string tierName { get; private set; }

        public string tierDisplayName { get; private set; }
    }
}
