namespace Wellezo.Poker.UI.SocialHub
{
    using Wellezo.Casino.Tracking.ZTrack;
    using Wellezo.Casino.Unity;
    using Wellezo.Poker.StatTracking;

    /// <summary>
    /// Reports what happens to the social hub, or to one of its tabs when the tab has its own
    /// tracker: its zTrackClass names which one.
    /// </summary>
    public class SocialHubTracker : Behavior
    {
        public const string Counter = "social";
        public const string Kingdom = "social_hub";

        public string zTrackClass = "social_hub";

        public void CloseButtonPressed()
        {
            string location = ZTrackUtil.CurrentLocation();
            if (location == null)
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(Counter, null, Kingdom, location, zTrackClass, null, ZTrackConst.Genus.close);
                return;
            }

            new ZTrackReport()
                .Counter(Counter)
                .Kingdom(Kingdom)
                .Phylum(location)
                .Class(zTrackClass)
                .Genus(ZTrackConst.Genus.close)
                .Report();
        }
    }
}
