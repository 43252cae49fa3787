/*
 * Counts a store view each time the attached buy page popup finishes displaying, tagged with the
 * player's leagues tier. Start subscribes to the popup's displayed event and OnDestroy removes
 * that handler. The handler reports only when displaySuccess is Complete. Lever flags then pick
 * the leagues feature or the V2 feature, in that order, and one report is sent.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Poker.UI.Popups;
using Wellezo.Poker.Features.Leagues;
using Wellezo.Poker.Features.LeaguesV2;

namespace AssemblyCSharp
{
    public class BuyPageLeaguesTracker : Behavior
    {
        /// <summary>
        /// Must be assigned before Start runs, because Start asserts it and subscribes to its
        /// event.
        /// </summary>
        public BuyPagePopup buyPagePopup;
        
        public void Start()
        {
            Behavior.AssertTrue(this.buyPagePopup != null, "this.buyPagePopup was null", "tracking", "BuyPage", "popup", "purchasing");
            
            // OnDestroy removes this handler, so the popup does not keep calling into a destroyed
            // tracker.
            buyPagePopup.displayed += OnBuyPageDisplayed;
        }
        
        public void OnDestroy()
        {
            if (buyPagePopup != null)
            {
                buyPagePopup.displayed -= OnBuyPageDisplayed;
            }
        }
        
        private void OnBuyPageDisplayed(Popup sender, PopupDisplayedEventArgs e)
        {
            //track leagues counter
            if (buyPagePopup.displaySuccess == BuyPagePopup.DisplaySuccess.Complete)
            {
                TrackLeaguesBuyPageStat();
            }
        }

        private void TrackLeaguesBuyPageStat()
        {
            // Stays null when the enabled feature is not cached, and the report is still sent with
            // a null family.
            string tier = null;

            // The first enabled lever wins. If both are on, only the leagues counter is sent; if
            // neither is on, nothing is sent.
            if (CasinoApp.instance.levers.Get<bool>("feature.UnifiedClient.Leagues", false))
            {
                LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>();

                if (leaguesFeature != null)
                {
                    tier = leaguesFeature.tierAsZtrackFamily;
                }

                this.TrackStat(ZTrackConst.Counter.leagues, tier);
            }
            else if (CasinoApp.instance.levers.Get<bool>("feature.UnifiedClient.LeaguesV2Feature", false))
            {
                LeaguesV2Feature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>();

                if (leaguesFeature != null)
                {
                    // V2 reports the tier index as text, so index 2 is sent as "2".
                    tier = leaguesFeature.model.currentTierIndex.ToString();
                }

                this.TrackStat(ZTrackConst.Counter.leaguesv2, tier);
            }
        }

        /// <summary>
        /// Each call counts one view (Value 1) under purchases, store and view, with the tier
        /// passed through FamilyStrict.
        /// </summary>
        private void TrackStat(ZTrackConst.Counter counter, string family)
        {
            new ZTrackReport()
                .Counter(counter)
                .Kingdom(ZTrackConst.Kingdom.purchases)
                .Phylum(ZTrackConst.Phylum.store)
                .FamilyStrict(family)
                .Genus(ZTrackConst.Genus.view)
                .Value(1)
                .Report();
        }
    }
}
