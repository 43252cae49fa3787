/*
 * Holds a PlayMaker state until the leagues user status, compared by name, equals statusToMatch,
 * then fires eventToFire and finishes. The feature is requested on entry, and the current status
 * is checked first; otherwise a UserStatusChanged handler rechecks each new status. Leaving the
 * state removes the handler and cancels the request, and a failed request finishes without firing.
 */
namespace Wellezo.Poker.Unity.Leagues.Playmaker
{
    [global::HutongGames.PlayMaker.ActionCategory("Leagues")]
    [global::HutongGames.PlayMaker.Tooltip("Waits until the leagues user status matches then fires the given event. Does not fire anything if there is no leagues feature")]
    public class LeaguesWaitForUserStatus : global::HutongGames.PlayMaker.FsmStateAction
    {
        /// <summary>
        /// Compared with the name from UserStatus.ToString by exact string equality, so it must
        /// match the enum member name, including case.
        /// </summary>
        [global::HutongGames.PlayMaker.Title("Status To Match")]
        [global::HutongGames.PlayMaker.RequiredField]
        public string statusToMatch;
        [global::HutongGames.PlayMaker.Title("Event to fire when matching")]
        public global::HutongGames.PlayMaker.FsmEvent eventToFire;
        /// <summary>
        /// Starts as the empty cancelable so RemoveLeaguesEventHandlers can call Cancel before any
        /// request exists.
        /// </summary>
        private global::Wellezo.Casino.Utility.ICancelable leaguesFeatureRequest = global::Wellezo.Casino.Utility.EmptyCancelable.Instance;

        public override void OnEnter()
        {
            leaguesFeatureRequest = global::Wellezo.Casino.CasinoApp.instance.features.Request<global::Wellezo.Poker.Features.Leagues.LeaguesFeature>(this.LeaguesFeatureInitialized, this.LeaguesFeatureFailed);
        }

        public override void OnExit()
        {
            RemoveLeaguesEventHandlers();
        }

        private void OnDestroy()
        {
            RemoveLeaguesEventHandlers();            
        }

        private void LeaguesFeatureInitialized(global::Wellezo.Poker.Features.Leagues.LeaguesFeature leaguesFeature)
        {
            // A status that already matches fires at once and skips the subscription.
            if(DoStatusCheck(leaguesFeature.currentUserStatus))
            {
                return;
            }

            leaguesFeature.UserStatusChanged += OnUserStatusChanged;
        }

        private void LeaguesFeatureFailed()
        {
            this.Finish();
        }

        private void OnUserStatusChanged(global::Wellezo.Poker.Features.Leagues.LeaguesFeature.UserStatus newStatus)
        {
            DoStatusCheck(newStatus);
        }

        private bool DoStatusCheck(global::Wellezo.Poker.Features.Leagues.LeaguesFeature.UserStatus userStatus)
        {
            if (userStatus.ToString() == statusToMatch)
            {
                this.Fsm.Event(eventToFire);
                this.Finish();
                return true;
            }

            return false;
        }

        private void RemoveLeaguesEventHandlers()
        {
            // Unsubscribes through the cached feature; removing a handler that was never added
            // leaves a C# event unchanged.
            global::Wellezo.Poker.Features.Leagues.LeaguesFeature leaguesFeature = global::Wellezo.Casino.CasinoApp.instance.features.GetCached<global::Wellezo.Poker.Features.Leagues.LeaguesFeature>("feature.UnifiedClient.Leagues");
            if (leaguesFeature != null)
            {
                leaguesFeature.UserStatusChanged -= OnUserStatusChanged;
            }

            leaguesFeatureRequest.Cancel();
        }
    }
}
