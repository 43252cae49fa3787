/*
 * Tells the server, through the leagues feature, that the new-season introduction was seen, then
 * finishes the PlayMaker action. The feature is taken from the cache when present and requested
 * otherwise; a failed request logs an error and finishes without notifying.
 */
namespace Wellezo.Poker.Unity.Leagues.Playmaker
{
    [global::HutongGames.PlayMaker.ActionCategory("Leagues")]
    [global::HutongGames.PlayMaker.Tooltip("Notifies the server that the user has finished viewing the new season FTUE on the mobile.")]
    public class LeaguesNotifyServerFtueFinished : global::HutongGames.PlayMaker.FsmStateAction
    {
        public override void OnEnter()
        {
            global::Wellezo.Poker.Features.Leagues.LeaguesFeature cachedFeature = global::Wellezo.Casino.CasinoApp.instance.features.GetCached<global::Wellezo.Poker.Features.Leagues.LeaguesFeature>("feature.UnifiedClient.Leagues");
            if (cachedFeature != null) 
            {
                this.LeaguesFeatureInitialized(cachedFeature);
            }
            else
            {
                global::Wellezo.Casino.CasinoApp.instance.features.Request<global::Wellezo.Poker.Features.Leagues.LeaguesFeature>(this.LeaguesFeatureInitialized, this.LeaguesFeatureFailed);
            }
        }

        private void LeaguesFeatureInitialized(global::Wellezo.Poker.Features.Leagues.LeaguesFeature leaguesFeature)
        {
            // A null feature returns before notifying and before Finish is called.
            if (leaguesFeature == null)
            {
                return;
            }
            leaguesFeature.NotifyLeaguesSeasonFtueSeen();

            base.Finish();
        }

        private void LeaguesFeatureFailed()
        {
            global::Wellezo.Casino.Singleton<global::Wellezo.Casino.Log>.instance.Error("Leagues feature not defined. LeaguesNotifyServerFtueFinished action will not run.");
            base.Finish();
        }
    }
}
