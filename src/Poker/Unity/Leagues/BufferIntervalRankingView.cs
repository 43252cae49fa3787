/*
 * Shows leagues leaderboards during the buffer interval, switching between a friend leaderboard
 * and a league bucket by toggling two root objects, and records each view and click as a tracking
 * counter. Initialize reads the cached LeaguesFeature and its season. If either is missing, it
 * logs an error and removes itself from its container through DismissSelf. When the feature allows
 * the friend leaderboard, it binds friendSource to the table view and shows the friend root;
 * otherwise the whole leaderboards tab is hidden. The button handlers only toggle the roots and
 * track; they do not rebind the table.
 */
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Casino;
using Wellezo.Casino.Social;
using Wellezo.Poker.Features.Leagues;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Poker.Unity.Leagues
{
	public class BufferIntervalRankingView : BaseLeaguesView
	{
		[SerializeField]
		private LeaguesRankingDataSource friendSource;

		[SerializeField]
		private DynamicTableView tableView;
		
		[SerializeField]
		private GameObject friendLeaderboardRoot;

		[SerializeField]
		private GameObject leaguesBucketRoot;

		[SerializeField]
		private GameObject leaderboardsTabRoot;

		/// <summary>
		/// This only asserts that the serialized table view is assigned;
		/// SetDataSourceForLeaderboardTableView later uses it without a null check.
		/// </summary>
		void Start()
		{
			AssertTrue(tableView != null, "Table view was null in BufferIntervalRankingView", "Leagues");
		}

		public override void Initialize()
		{
			// Validate that I have the required state for this buffer ranking view
			LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if(leaguesFeature == null)
			{
				Log.instance.Error("RankingView: Unable to get a reference to the leagues feature");
				DismissSelf();
				return;
			}
			
			LeaguesSeasonData season = leaguesFeature.season;
			if(season == null)
			{
				Log.instance.Error("RankingView: LeaguesFeature has no season data");
				DismissSelf();
				return;
			}

			// When the friend leaderboard is off, the tab root is hidden, no data source is bound
			// and no view counter is sent.
			if(!leaguesFeature.showFriendLeaderboardDuringBufferInterval)
			{
				leaderboardsTabRoot.SetActive(false);
			}
			else
			{
				// Show friend leaderboard by default
				this.SetDataSourceForLeaderboardTableView(this.friendSource);
				friendLeaderboardRoot.SetActive(true);
				leaguesBucketRoot.SetActive(false);
				TrackLeaderboardStat("friend_leaderboard", "view");
			}
		}

		/// <summary>
		/// Each tab press records a click and then a view counter under the same class name, with
		/// the tab switch between them.
		/// </summary>
		public void FriendButtonPressed()
		{
			TrackLeaderboardStat("friend_leaderboard", "click");
			
			friendLeaderboardRoot.SetActive(true);
			leaguesBucketRoot.SetActive(false);
		
			TrackLeaderboardStat("friend_leaderboard", "view");
		}

		public void BucketButtonPressed()
		{
			TrackLeaderboardStat("league_leaderboard", "click");
			
			friendLeaderboardRoot.SetActive(false);
			leaguesBucketRoot.SetActive(true);
			
			TrackLeaderboardStat("league_leaderboard", "view");
		}
		
		public void HelpButtonPressed()
		{
			TrackLeaderboardStat("how_leagues_works", "click");
		}

		private void SetDataSourceForLeaderboardTableView(DynamicTableDataSource dataSource)
		{
			this.tableView.SetDataSource(dataSource);
		}
		
		/// <summary>
		/// Builds one counter with the fixed box "leagues", context "1" and element "frame". The
		/// kingdom comes from the current screen: "lobby" for LobbyScreen, or "table" when at a
		/// table screen. Any other screen, or a missing LeaguesFeature for the family, flags an
		/// error. In that case the same values, with null where unresolved, go to
		/// FailedToMakeZTrackCall instead of AppendCounter.
		/// </summary>
		private void TrackLeaderboardStat(string className, string genus)
		{
			bool ztrackError = false;
			
			string kingdom = null;
			
			string screenId = ScreenManager.instance.GetCurrentScreen();
			
			if(screenId == "LobbyScreen")
			{
				kingdom = "lobby";
			}
			else if(ScreenManager.instance.AtTableScreen())
			{
				kingdom = "table";
			}
			else
			{
				ztrackError = true;
			}
			
			string family = null;
			LeaguesFeature leagueFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if(leagueFeature != null)
			{
				family = leagueFeature.tierAsZtrackFamily;
			}
			else
			{
				ztrackError = true;
			}
			
			string element = "frame";
			string box = "leagues";
			string context = "1";
			
			if(ztrackError)
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall(box, context, kingdom, element, className, family, genus);
			}
			else
			{
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter(box, context, kingdom, element, className, family, genus);
			}
		}
	}
}
