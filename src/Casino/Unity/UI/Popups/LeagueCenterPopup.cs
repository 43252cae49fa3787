/*
 * Hosts a tabbed league center popup that shows one pooled tab prefab at a time inside
 * contentContainer, swapped by ReplaceCurrentContent. Start picks the first tab from the cached
 * LeaguesV2Feature. It then requests and subscribes to that feature, so OnFeatureUpdate can wire
 * or unwire the tab buttons according to the opt status. Loading a tab hides that tab's own
 * button, and the load callback reports a view stat; the four tab handlers also report a click
 * stat. OnDestroy removes the button and feature subscriptions and cancels both feature requests.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Features;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.UI;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.LeaguesV2;
using Wellezo.Poker.UI.Popups;
using Wellezo.Poker.Unity.LeaguesV2;


namespace Wellezo.Casino.Unity.UI.Popups
{
    public class LeagueCenterPopup : Popup
    {
        public static string Name = "LeagueCenterPopup";

        [SerializeField]
        [RequireField]
        private GameObject contentContainer;

        /// <summary>
        /// ReplaceCurrentContent compares these names as strings to decide which tab button to
        /// hide, so they must match the names passed to it exactly.
        /// </summary>
        [SerializeField] private string leagueCenterTabMainPrefabName = "LeagueCenterTabMain";
        [SerializeField] private string leagueCenterTabLeaderboardPrefabName = "LeagueCenterTabLeaderboard";
        [SerializeField] private string leagueCenterTabCareerPrefabName = "LeagueCenterTabCareer";        
        [SerializeField] private string leagueCenterTabRewardsPrefabName = "LeagueCenterTabRewards";
        /// <summary>
        /// This is Start's fallback tab; it is not serialized, so it stays the leaderboard name
        /// whatever the inspector value of leagueCenterTabLeaderboardPrefabName is.
        /// </summary>
        private string defaultPrefabName = "LeagueCenterTabLeaderboard";

        [RequireField]
        [SerializeField]
        private ButtonPressedEventHandler mainButton;

        [SerializeField]
        [RequireField]
        private ButtonPressedEventHandler leaderboardButton;

        [RequireField]
        [SerializeField]
        private ButtonPressedEventHandler careerButton;

        [RequireField]
        [SerializeField]
        private ButtonPressedEventHandler rewardsButton;

        [SerializeField]
        [RequireField]
        private ButtonPressedEventHandler faqButton;

        /// <summary>
        /// OnFeatureUpdate shows every object here when the user is not opted in and hides them all
        /// when the user is opted in.
        /// </summary>
        [RequireField]
        [SerializeField]
        private GameObject[] buttonFades;

        /// <summary>
        /// Kept between loads, since only the faq and main handlers change it; the prefab load
        /// callback reads it and hands it to the main tab controller.
        /// </summary>
        private bool scrollToFaq;

        /// <summary>
        /// Both requests start as EmptyCancelable, so OnDestroy can cancel them without null
        /// checks.
        /// </summary>
        private ICancelable leaguesV2FeatureRequest = EmptyCancelable.Instance;
        private ICancelable leagueCenterFeatureRequest = EmptyCancelable.Instance;

        private GameObject loadedContentInstance;

        private const string GetTicketsResponseKey = "tickets";

        private const string RewardsDataResponseKey = "rewardsLocalizedData";

        private const string BronzeRewardDataKey = "b";

        private const string SilverRewardDataKey = "s";

        private const string GoldRewardDataKey = "g";

        private const string RewardTicketAmountKey = "ticketAmount";

        private const string RewardLocalizedTitleKey = "localizedTitle";

        private const string RewardLocalizedGetMoreTextKey = "localizedGetMoreText";

        public override void Start()
        {
            base.Start();

            // The main tab opens first only when the feature is cached, the user is opted in and
            // there is no leagueLeaderboardUser. For example, an opted-in user who has a
            // leaderboard user still gets the leaderboard tab, and an uncached feature also falls
            // back to the leaderboard tab.
            var leagues = CasinoApp.instance.features.GetCached<LeaguesV2Feature>("feature.UnifiedClient.LeaguesV2Feature");            
            string newPrefabName = defaultPrefabName;
            if (leagues != null && leagues.model.leagueLeaderboardUser == null && leagues.model.optStatus)
            {
                newPrefabName = leagueCenterTabMainPrefabName;
            }
            ReplaceCurrentContent(newPrefabName, ZTrackConst.Class.league);
            // This class adds no handlers to the tab buttons until OnFeatureLoaded runs through
            // this subscription.
            leaguesV2FeatureRequest = CasinoApp.instance.features.RequestAndSubscribe<LeaguesV2Feature>(OnFeatureLoaded, false);
            // LeagueCenterFeature is only requested here, not subscribed; the handle is kept so
            // OnDestroy can cancel it.
            leagueCenterFeatureRequest = CasinoApp.instance.features.Request<Wellezo.Poker.Features.LeagueCenter.LeagueCenterFeature>(false);
        }

        public override void OnDestroy()
        {
            // Removing a handler that was never added does nothing for a C# delegate, so these
            // removals run whatever the opt status was.
            mainButton.onPreciseUpPressed -= OnLeagueCenterMainButtonPressed;
            leaderboardButton.onPreciseUpPressed -= OnLeagueCenterLeaderboardButtonPressed;
            rewardsButton.onPreciseUpPressed -= OnLeagueCenterRewardsButtonPressed;
            careerButton.onPreciseUpPressed -= OnLeagueCenterCareerButtonPressed;
            faqButton.onPreciseUpPressed -= OnLeagueCenterFaqButtonPressed;

            leagueCenterFeatureRequest.Cancel();
            leaguesV2FeatureRequest.Cancel();

            // No reference to the feature is kept, so it is looked up from the cache again to
            // detach OnFeatureUpdate.
            var feature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>("feature.UnifiedClient.LeaguesV2Feature");
            if (feature != null)
            {
                feature.FeatureUpdated -= OnFeatureUpdate;
            }
            base.OnDestroy();
        }

        private void OnFeatureLoaded(LeaguesV2Feature leaguesV2)
        {
            // Applies the current state once and then subscribes; removing the handler before
            // adding it keeps a single subscription even if this callback runs more than once.
            OnFeatureUpdate(leaguesV2);
            leaguesV2.FeatureUpdated -= OnFeatureUpdate;     
            leaguesV2.FeatureUpdated += OnFeatureUpdate;     
        }

        private void OnFeatureUpdate(LeaguesV2Feature feature)
        {
            bool isOptedIn = feature.model.optStatus;

            // All handlers are removed first so repeated updates never stack duplicates; they are
            // added back only when the user is opted in, which leaves the buttons without these
            // handlers otherwise.
            mainButton.onPreciseUpPressed -= OnLeagueCenterMainButtonPressed;
            leaderboardButton.onPreciseUpPressed -= OnLeagueCenterLeaderboardButtonPressed;
            rewardsButton.onPreciseUpPressed -= OnLeagueCenterRewardsButtonPressed;
            careerButton.onPreciseUpPressed -= OnLeagueCenterCareerButtonPressed;
            faqButton.onPreciseUpPressed -= OnLeagueCenterFaqButtonPressed;

            if (isOptedIn)
            {
                mainButton.onPreciseUpPressed += OnLeagueCenterMainButtonPressed;
                leaderboardButton.onPreciseUpPressed += OnLeagueCenterLeaderboardButtonPressed;
                rewardsButton.onPreciseUpPressed += OnLeagueCenterRewardsButtonPressed;
                careerButton.onPreciseUpPressed += OnLeagueCenterCareerButtonPressed;
                faqButton.onPreciseUpPressed += OnLeagueCenterFaqButtonPressed;
            }

            // When the user is not opted in, the faq button is hidden and every fade is shown.
            faqButton.gameObject.SetActive(isOptedIn);

            foreach (var fade in buttonFades)
            {
                fade.SetActive(!isOptedIn);
            }
        }

        /// <summary>
        /// Opens LeagueCenterFtuePopup when the feature's showLeagueCenterFTUE flag is set; with no
        /// cached feature it only logs an error.
        /// </summary>
        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            var leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>("feature.UnifiedClient.LeaguesV2Feature");
            if (leaguesFeature == null)
            {
                Singleton<Log>.instance.Error("LeagueCenterPopup: OnDisplayed called without a loaded LeaguesFeature");
                return PopupDisplayedEventArgs.EmptyInstance;
            }
            if (leaguesFeature.model.showLeagueCenterFTUE)
            {
                ShowLeagueCenterFTUE();
            }
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        private void ShowLeagueCenterFTUE()
        {
            // The load callback only logs a failed creation; nothing else depends on the created
            // popup here.
            Singleton<PopupFactory>.instance.CreatePopup(LeagueCenterFtuePopup.Name, delegate(GameObject popup)
            {
                if (popup == null)
                {
                    Singleton<Log>.instance.Error("Failed to load popup name=\"{0}\"", LeagueCenterFtuePopup.Name);
                }
            }, true);
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return PopupDismissedEventArgs.EmptyInstance;
        }

        /// <summary>
        /// Hides the button of the tab being loaded, recycles the current instance, and removes
        /// this popup's earlier prefab requests before requesting the new prefab under
        /// contentContainer. The faq button is left as it is.
        /// </summary>
        public void ReplaceCurrentContent(string newContentPrefabName, ZTrackConst.Class statClass)
        {
            if (string.IsNullOrEmpty(newContentPrefabName))
            {
                Singleton<Log>.instance.Error("ReplaceCurrentContent, null or empty prefabName");
                return;
            }

            // For example, loading "LeagueCenterTabCareer" hides careerButton and shows the main,
            // leaderboard and rewards buttons.
            mainButton.gameObject.SetActive(newContentPrefabName != leagueCenterTabMainPrefabName);
            careerButton.gameObject.SetActive(newContentPrefabName != leagueCenterTabCareerPrefabName);
            leaderboardButton.gameObject.SetActive(newContentPrefabName != leagueCenterTabLeaderboardPrefabName);
            rewardsButton.gameObject.SetActive(newContentPrefabName != leagueCenterTabRewardsPrefabName);

            ClearCurrentContent();

            PrefabPoolManager.instance.RemovePrefabRequest(this);
            PrefabPoolManager.instance.RequestInstance(this, newContentPrefabName, contentContainer.transform, delegate(GameObject prefab)
            {
                if (prefab == null)
                {
                    Singleton<Log>.instance.Error("Failed to instantiate prefab with name=\"{0}\"", newContentPrefabName);
                    return;
                }

                // The instance is stored only on success, so a failed load leaves nothing for
                // ClearCurrentContent to recycle.
                loadedContentInstance = prefab;

                // Only the main tab receives scrollToFaq, and the value is read when this callback
                // runs, not when the request was made.
                if (newContentPrefabName == leagueCenterTabMainPrefabName)
                {
                    var isFeatureCheck = prefab.GetComponent<LeagueCenterMainController>();
                    if (isFeatureCheck != null)
                    {
                        isFeatureCheck.SetScrollToFaq(scrollToFaq);
                    }
                }

                // Special case to track both open and update.
                TrackLeagueCenterTabStat(statClass, ZTrackConst.Genus.view);
            });
        }

        /// <summary>
        /// Recycles only while the pool manager instance is valid, but always drops the reference,
        /// so the same instance is never recycled twice by this method.
        /// </summary>
        public void ClearCurrentContent()
        {
            if (loadedContentInstance != null)
            {
                if (PrefabPoolManager.IsInstanceValid())
                {
                    PrefabPoolManager.instance.Recycle(loadedContentInstance);
                }
                loadedContentInstance = null;
            }
        }

        /// <summary>
        /// Opens the main tab with scrollToFaq set; unlike the tab handlers, it reports no click
        /// stat, only the view stat from the load callback.
        /// </summary>
        public void OnLeagueCenterFaqButtonPressed()
        {
            scrollToFaq = true;
            ReplaceCurrentContent(leagueCenterTabMainPrefabName, ZTrackConst.Class.league);
        }

        public void OnLeagueCenterMainButtonPressed()
        {
            // Clearing the flag means only faq-triggered loads pass true to the main controller.
            scrollToFaq = false;
            ReplaceCurrentContent(leagueCenterTabMainPrefabName, ZTrackConst.Class.league);
            // The click stat is reported here, while the matching view stat comes from the prefab
            // load callback.
            TrackLeagueCenterTabStat(ZTrackConst.Class.league, ZTrackConst.Genus.click);
        }

        public void OnLeagueCenterLeaderboardButtonPressed()
        {
            ReplaceCurrentContent(leagueCenterTabLeaderboardPrefabName, ZTrackConst.Class.leaderboard);
            TrackLeagueCenterTabStat(ZTrackConst.Class.leaderboard, ZTrackConst.Genus.click);
        }

        public void OnLeagueCenterCareerButtonPressed()
        {
            ReplaceCurrentContent(leagueCenterTabCareerPrefabName, ZTrackConst.Class.career);
            TrackLeagueCenterTabStat(ZTrackConst.Class.career, ZTrackConst.Genus.click);
        }

        public void OnLeagueCenterRewardsButtonPressed()
        {
            ReplaceCurrentContent(leagueCenterTabRewardsPrefabName, ZTrackConst.Class.rewards);
            TrackLeagueCenterTabStat(ZTrackConst.Class.rewards, ZTrackConst.Genus.click);
        }

        /// <summary>
        /// Builds one leaguesv2 report whose family is the current tier index as a string, for
        /// example 2 becomes "2". When the feature is not cached, the family is null and an error
        /// is logged, but the report is still sent.
        /// </summary>
        private void TrackLeagueCenterTabStat(ZTrackConst.Class statClass, ZTrackConst.Genus statGenus)
        {
            var leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>("feature.UnifiedClient.LeaguesV2Feature");

            if (leaguesFeature == null)
            {
                Singleton<Log>.instance.Error("LeagueCenterPopup: TrackLeagueCenterTabButtonPressed called without a loaded LeaguesFeature");
            }

            var zTrackReport = new ZTrackReport();
            zTrackReport.Counter(ZTrackConst.Counter.leaguesv2);
            zTrackReport.KingdomStrict(ZTrackConst.Kingdom.lobby);
            zTrackReport.Phylum(ZTrackConst.Kingdom.center);
            zTrackReport.Class(statClass);
            zTrackReport.FamilyStrict(leaguesFeature == null ? null : leaguesFeature.model.currentTierIndex.ToString());
            zTrackReport.Genus(statGenus);
            zTrackReport.Report();
        }
    }
}
