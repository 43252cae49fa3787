/*
 * Passes the league point total from the loaded leagues feature to a rewards table data source so
 * it can choose in-game prizes. If the feature request fails, it passes zero instead.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Leagues;
using Wellezo.Poker.Unity.Leagues.Ftue;

namespace Wellezo.Poker.Unity.Leagues.EndOfSeason
{
	public class RewardsView : Behavior
	{
		public RewardsDataSource dataSource;
		
		private ICancelable leaguesFeatureRequest = EmptyCancelable.Instance;
		
		private void Start()
		{
			AssertTrue(this.dataSource != null, "this.dataSource was null", "Leagues", "Rewards", "DynamicTable");
			
			leaguesFeatureRequest = CasinoApp.instance.features.Request<LeaguesFeature>(OnLeaguesFeatureInitialized, OnLeaguesFeatureFailed, false);
		}

		private void OnDestroy()
		{
			leaguesFeatureRequest.Cancel();
		}

		// Event Handlers
		private void OnLeaguesFeatureInitialized(LeaguesFeature leaguesFeature)
		{
			// The value is cast to long. SetLeaguePointAmount ignores it with a warning unless the
			// data source's reward type is InGamePrize.
			dataSource.SetLeaguePointAmount((long)leaguesFeature.previousSeasonLeaguePoints);
		}
		
		private void OnLeaguesFeatureFailed()
		{
			Log.instance.Error("RewardsView: Unable to get a reference to the leagues feature");
			dataSource.SetLeaguePointAmount(0);
		}
	}
}
