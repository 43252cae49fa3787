/*
 * Drives a lobby button that mirrors the leagues feature. Awake first shows a syncing display,
 * then either uses an already cached feature (asking it to refresh when the model says so) or
 * requests the feature and subscribes to it. Each feature callback maps the model's flags to one
 * ButtonState in a fixed priority order. DisplayState then toggles the labels, badge, rank bar,
 * shine and collider for that state, and falls back to the syncing display while leaderboards are
 * invalid. OnClick reads the same currentState to pick an action and a tracking class, and
 * OnDestroy cancels pending requests and unsubscribes from the cached feature.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.LeaguesV2;
using Wellezo.Poker.Unity.LeaguesV2;
using Wellezo.Poker.UI.LeaguesV2;
using Wellezo.Poker.UI.Messaging;

namespace Wellezo.Poker.UI.Screens
{
    public class LeaguesV2LobbyButtonController : Behavior
    {
        private const string SyncLocKey = "leaguesv2.lobby.sync";
        private const string FtueLocKey = "leaguesv2.lobby.ftue";
        private const string LockedLocKey = "leaguesv2.lobby.locked";
        private const string ResultsLocKey = "leaguesv2.lobby.results";
        private const string RejoinLocKey = "leaguesv2.lobby.rejoin";
        private const string RankLocKey = "leaguesv2.lobby.rank";
        private const string PlayLocKey = "leaguesv2.lobby.play";

        [Wellezo.Casino.RequireField][SerializeField] private BoxCollider buttonCollider;
        [Wellezo.Casino.RequireField][SerializeField] private TimeRemainingLabel countdownLabel;
        [Wellezo.Casino.RequireField][SerializeField] private UILabel descriptionLabel;
        [Wellezo.Casino.RequireField][SerializeField] private GameObject labelPill;
        [Wellezo.Casino.RequireField][SerializeField] private GameObject shineObject;
        [Wellezo.Casino.RequireField][SerializeField] private GameObject fadeObject;
        [Wellezo.Casino.RequireField][SerializeField] private BadgeDisplayer currentTierBadge;
        [Wellezo.Casino.RequireField][SerializeField] private GameObject leaguesLogo;
        [Wellezo.Casino.RequireField][SerializeField] private RankingPromotionInfo rankBar;
        [Wellezo.Casino.RequireField][SerializeField] private TierZoneConfig zoneConfig;

        private ICancelable leaguesV2FeatureRequest = EmptyCancelable.Instance;
        private ICancelable messagingManagerRequest = EmptyCancelable.Instance;

        /// <summary>
        /// Loading is only ever assigned in Awake, and neither DisplayState nor OnClick has a case
        /// for it, so in that state nothing is drawn beyond the syncing display and a click does
        /// nothing.
        /// </summary>
        private enum ButtonState
        {
            Loading,
            Normal,
            ShowFtue,
            Updated,
            Locked,
            OptedOut
        }

        /// <summary>
        /// Written by OnFeatureUpdate and read by OnClick. It keeps the computed state even when
        /// DisplayState shows the syncing display because leaderboards are invalid, but that
        /// display disables the collider.
        /// </summary>
        private ButtonState currentState;

        private void Awake()
        {
            // Starting in Loading with the syncing display leaves the collider disabled until
            // feature data arrives.
            currentState = ButtonState.Loading;
            DisplayLoadingState();

            // A null result means the feature is not loaded yet, so the else branch requests it
            // instead.
            LeaguesV2Feature leaguesV2 = CasinoApp.instance.features.GetCached<LeaguesV2Feature>();
            if (leaguesV2 != null)
            {
                OnFeatureLoaded(leaguesV2);
                // The cached data is drawn first so the button fills in at once. Any update the
                // refresh raises through FeatureUpdated reaches OnFeatureUpdate through the
                // subscription that OnFeatureLoaded has just made.
                if (leaguesV2.model.autoRefreshOnReturnToLobby)
                {
                    leaguesV2.RefreshFeature();
                }
            }
            else
            {
                leaguesV2FeatureRequest = CasinoApp.instance.features.RequestAndSubscribe<LeaguesV2Feature>(OnFeatureLoaded);
            }
        }

        /// <summary>
        /// The button is redrawn at once from the current model, and OnFeatureUpdate is then hooked
        /// to later FeatureUpdated events.
        /// </summary>
        private void OnFeatureLoaded(LeaguesV2Feature leaguesV2)
        {
            OnFeatureUpdate(leaguesV2);

            // Removing the handler before adding it means that repeated calls, such as from the
            // subscribe request, never register OnFeatureUpdate twice.
            leaguesV2.FeatureUpdated -= OnFeatureUpdate;
            leaguesV2.FeatureUpdated += OnFeatureUpdate;
        }

        private void OnDestroy()
        {
            leaguesV2FeatureRequest.Cancel();
            messagingManagerRequest.Cancel();

            // Unsubscribes through whatever instance is cached now. If nothing is cached there is
            // no event to detach from.
            LeaguesV2Feature leaguesV2 = CasinoApp.instance.features.GetCached<LeaguesV2Feature>();
            if (leaguesV2 == null)
            {
                return;
            }

            leaguesV2.FeatureUpdated -= OnFeatureUpdate;
        }

        /// <summary>
        /// Flags are checked in priority order: locked, then opted out, then league center FTUE,
        /// then new results. Example: lockedStatus true with newState true gives Locked. zoneConfig
        /// is rebuilt on every update, before the state is chosen.
        /// </summary>
        private void OnFeatureUpdate(LeaguesV2Feature leaguesV2)
        {
            zoneConfig.CreateConfigsForCurrentTier(leaguesV2);

            if (leaguesV2.model.lockedStatus)
            {
                currentState = ButtonState.Locked;
            }
            else if (!leaguesV2.model.optStatus)
            {
                currentState = ButtonState.OptedOut;
            }
            else if (leaguesV2.model.showLeagueCenterFTUE)
            {
                currentState = ButtonState.ShowFtue;
            }
            else if (leaguesV2.model.newState)
            {
                currentState = ButtonState.Updated;
            }
            else
            {
                currentState = ButtonState.Normal;
            }

            DisplayState(leaguesV2);
        }

        private void DisplayState(LeaguesV2Feature leaguesV2)
        {
            // Invalid leaderboards override any state and show the syncing display, which also
            // turns the fade on and the collider off.
            if (!leaguesV2.model.areLeaderboardsValid)
            {
                DisplayLoadingState();
                return;
            }

            // Outside the syncing display, the fade is shown only while the model is locked.
            fadeObject.gameObject.SetActive(leaguesV2.model.lockedStatus);

            switch (currentState)
            {
                case ButtonState.Normal:
                    buttonCollider.enabled = true;
                    countdownLabel.gameObject.SetActive(true);
                    // An end time of -1 means there is no countdown target, so the play text is
                    // shown instead.
                    if (leaguesV2.model.intervalUnixEndTime == -1L)
                    {
                        countdownLabel.SetText(PlayLocKey.ZLocalize());
                    }
                    else
                    {
                        countdownLabel.SetTargetTime(leaguesV2.model.intervalUnixEndTime);
                    }

                    if (leaguesV2.model.leagueLeaderboardUser != null)
                    {
                        // The ranking is zero-based for display, so ranking 0 shows as rank 1.
                        // With no leaderboard user, the rank shows "--".
                        descriptionLabel.text = RankLocKey.ZLocalize(leaguesV2.model.leagueLeaderboardUser.ranking + 1);
                    }
                    else
                    {
                        descriptionLabel.text = RankLocKey.ZLocalize("--");
                    }
                    labelPill.SetActive(false);
                    shineObject.SetActive(false);
                    rankBar.gameObject.SetActive(true);
                    rankBar.Setup(leaguesV2);
                    currentTierBadge.gameObject.SetActive(true);
                    currentTierBadge.SetupBadge(leaguesV2.model.currentTierIndex);
                    leaguesLogo.gameObject.SetActive(false);
                    break;

                case ButtonState.ShowFtue:
                    buttonCollider.enabled = true;
                    countdownLabel.gameObject.SetActive(false);
                    descriptionLabel.text = FtueLocKey.ZLocalize();
                    labelPill.SetActive(true);
                    shineObject.SetActive(true);
                    rankBar.gameObject.SetActive(false);
                    currentTierBadge.gameObject.SetActive(false);
                    leaguesLogo.gameObject.SetActive(true);
                    break;

                case ButtonState.Updated:
                    buttonCollider.enabled = true;
                    countdownLabel.gameObject.SetActive(false);
                    descriptionLabel.text = ResultsLocKey.ZLocalize();
                    labelPill.SetActive(false);
                    shineObject.SetActive(true);
                    rankBar.gameObject.SetActive(false);
                    currentTierBadge.gameObject.SetActive(true);
                    currentTierBadge.SetupBadge(leaguesV2.model.currentTierIndex);
                    leaguesLogo.gameObject.SetActive(false);
                    break;

                case ButtonState.Locked:
                    // Locked is the only feature-driven state that disables the collider.
                    buttonCollider.enabled = false;
                    countdownLabel.gameObject.SetActive(false);
                    descriptionLabel.text = LockedLocKey.ZLocalize(4);
                    labelPill.SetActive(false);
                    shineObject.SetActive(false);
                    rankBar.gameObject.SetActive(false);
                    currentTierBadge.gameObject.SetActive(false);
                    leaguesLogo.gameObject.SetActive(true);
                    break;

                case ButtonState.OptedOut:
                    buttonCollider.enabled = true;
                    countdownLabel.gameObject.SetActive(false);
                    descriptionLabel.text = RejoinLocKey.ZLocalize();
                    labelPill.SetActive(false);
                    shineObject.SetActive(false);
                    rankBar.gameObject.SetActive(false);
                    currentTierBadge.gameObject.SetActive(false);
                    leaguesLogo.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Sets every element this button controls, so it can be called from any prior state,
        /// including during Awake before any feature data exists.
        /// </summary>
        private void DisplayLoadingState()
        {
            countdownLabel.gameObject.SetActive(false);
            descriptionLabel.text = SyncLocKey.ZLocalize();
            labelPill.SetActive(false);
            shineObject.SetActive(false);
            rankBar.gameObject.SetActive(false);
            currentTierBadge.gameObject.SetActive(false);
            leaguesLogo.gameObject.SetActive(true);
            buttonCollider.enabled = false;
            fadeObject.SetActive(true);
        }

        public void OnClick()
        {
            // Stays -1 when the feature is not cached, and is sent as the tracking Family value.
            int tierIndex = -1;
            LeaguesV2Feature leaguesV2 = CasinoApp.instance.features.GetCached<LeaguesV2Feature>();
            if (leaguesV2 != null)
            {
                tierIndex = leaguesV2.model.currentTierIndex;
            }

            switch (currentState)
            {
                case ButtonState.Normal:
                    ShowLeaguesCenter();
                    new ZTrackReport()
                        .Counter(ZTrackConst.Counter.leaguesv2)
                        .Kingdom(ZTrackConst.Kingdom.lobby)
                        .Phylum(ZTrackConst.Phylum.frame)
                        .Class(ZTrackConst.Class.normal)
                        .Family(tierIndex)
                        .Genus(ZTrackConst.Genus.click)
                        .Report();
                    break;

                case ButtonState.ShowFtue:
                    ShowLeaguesCenter();
                    new ZTrackReport()
                        .Counter(ZTrackConst.Counter.leaguesv2)
                        .Kingdom(ZTrackConst.Kingdom.lobby)
                        .Phylum(ZTrackConst.Phylum.frame)
                        .Class(ZTrackConst.Class.ftue)
                        .Family(tierIndex)
                        .Genus(ZTrackConst.Genus.click)
                        .Report();
                    break;
                
                case ButtonState.Updated:
                    // Updated does not open the league center directly. It requests the messaging
                    // manager, and the popup and the clearing of newState happen in
                    // OnMessagingManagerInitialized.
                    messagingManagerRequest = CasinoApp.instance.features.Request<AjaxMessagingManager>(OnMessagingManagerInitialized);
                    new ZTrackReport()
                        .Counter(ZTrackConst.Counter.leaguesv2)
                        .Kingdom(ZTrackConst.Kingdom.lobby)
                        .Phylum(ZTrackConst.Phylum.frame)
                        .Class(ZTrackConst.Class.updated)
                        .Family(tierIndex)
                        .Genus(ZTrackConst.Genus.click)
                        .Report();
                    break;

                // A locked button has no action and sends no tracking report.
                case ButtonState.Locked:
                    //nothing
                    break;
                
                case ButtonState.OptedOut:
                    ShowLeaguesCenter();
                    new ZTrackReport()
                        .Counter(ZTrackConst.Counter.leaguesv2)
                        .Kingdom(ZTrackConst.Kingdom.lobby)
                        .Phylum(ZTrackConst.Phylum.frame)
                        .Class(ZTrackConst.Class.optedout)
                        .Family(tierIndex)
                        .Genus(ZTrackConst.Genus.click)
                        .Report();
                    break;

                default:
                    //nothing
                    break;
            }
        }

        private void ShowLeaguesCenter()
        {
            // Popup creation is asynchronous. A null popup in the callback is only logged.
            Singleton<PopupFactory>.instance.CreatePopup(LeagueCenterPopup.Name, (popup) =>
            {
                if (popup == null)
                {
                    Singleton<Log>.instance.Error("Failed to load popup name=\"{0}\"", LeagueCenterPopup.Name);
                }
            });
        }

        /// <summary>
        /// Asks for the popup tied to the "PromotionEvent" realtime event, then clears newState on
        /// the cached model. The button is not redrawn here, so Updated stays until the next
        /// OnFeatureUpdate picks a new state.
        /// </summary>
        private void OnMessagingManagerInitialized(AjaxMessagingManager messagingManager)
        {
            messagingManager.RequestPopupFromRealTimeEvent("PromotionEvent");
            LeaguesV2Feature featureObject = CasinoApp.instance.features.GetCached<LeaguesV2Feature>();
            if (featureObject == null)
            {
                return;
            }

            featureObject.model.newState = false;
        }
    } 
}
