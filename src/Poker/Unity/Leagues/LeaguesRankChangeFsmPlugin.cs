/*
 * Sends "UserLeaguesRankChanged" to the assigned PlayMaker FSM whenever the leagues bucket
 * leaderboard changes and the user's bucketRankDelta is nonzero. It subscribes when the leagues
 * feature request completes, and OnDestroy cancels the request and unsubscribes.
 */
using Wellezo.Casino.Unity;
using Wellezo.Poker.Features.Leagues;

namespace Wellezo.Poker.Unity.Leagues
{
	public class LeaguesRankChangeFsmPlugin : Behavior
	{
		public PlayMakerFSM fsm;

		private Wellezo.Casino.Utility.ICancelable leaguesFeatureRequest = Wellezo.Casino.Utility.EmptyCancelable.Instance;

		public void Start()
		{
			AssertTrue(fsm != null, "Fsm not set in LeaguesRankChangeFsmPlugin");
			leaguesFeatureRequest = Wellezo.Casino.CasinoApp.instance.features.Request<LeaguesFeature>(LeaguesFeatureInitialized);
		}

		private void OnDestroy()
		{
			leaguesFeatureRequest.Cancel();
			LeaguesFeature leaguesFeature = Wellezo.Casino.CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature != null)
			{
				leaguesFeature.BucketLeaderboardChanged -= BucketLeaderboardChanged;
			}
		}

		private void LeaguesFeatureInitialized(LeaguesFeature leaguesFeature)
		{
			leaguesFeature.BucketLeaderboardChanged += BucketLeaderboardChanged;
		}

		private void BucketLeaderboardChanged()
		{
			LeaguesFeature leaguesFeature = Wellezo.Casino.CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			// A change that leaves the rank where it was, with a delta of 0, sends no event.
			if (leaguesFeature != null && leaguesFeature.bucketRankDelta != 0)
			{
				fsm.SendEvent("UserLeaguesRankChanged");
			}
		}
	}
}
