using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Poker.Features.Leagues;


namespace Wellezo.Poker.Unity.Leagues.Ftue
{
	public class FtueStatsTracker : Behavior
	{
		private const string LeaguesHasStartedFtue = "leaguesftue.hasstarted";

		#region zTrack methods
		/// <summary>
		/// Tracks ftue zTrack stats
		/// </summary>
		/// <param name="className">string value that represents which class the call is made from</param>
		/// <param name="genus">string value that represents which button was clicked</param>
		public void TrackFtueStat(string className, string genus)
		{
			bool trackingFailed = false;

			string screenName = null;
			// get screen name
			string currentScreenName = BehaviorSingleton<ScreenManager>.instance.GetCurrentScreen();
			// if the current screen is the lobby screen or a table screen
			if (currentScreenName == "LobbyScreen")
			{
				screenName = "lobby";
			}
			else if (BehaviorSingleton<ScreenManager>.instance.AtTableScreen())
			{
				screenName = "table";
			}
			else
			{
				trackingFailed = true;
			}

			string familyValue = null;
			LeaguesFeature feature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (feature != null)
			{
				familyValue = feature.tierAsZtrackFamily;
			}
			else
			{
				trackingFailed = true;
			}

			// get the class value
			string classVariableValue = "ftue";

			bool ftueIsCompleted = LocalStorage.instance.GetBoolForUser("leaguesftue.iscomplete", false);
			bool ftueHasBeenStarted = LocalStorage.instance.GetBoolForUser(LeaguesHasStartedFtue, false);
			bool atLobby = currentScreenName == "LobbyScreen";

			// Only a started, unfinished tutorial viewed in the lobby is tagged "ftue". A finished
			// tutorial, one never started, or any screen outside the lobby is tagged
			// "how_leagues_work".
			if (ftueIsCompleted || (!ftueHasBeenStarted && !ftueIsCompleted) || !atLobby)
			{
				classVariableValue = "how_leagues_work";
			}

			// phylum
			const string phylumValue = "leagues";
			// version
			const string versionValue = "1";

			// A failed call still passes along every field it collected, including any nulls.
			if (trackingFailed)
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall(phylumValue, versionValue, screenName,
					classVariableValue, className, familyValue, genus);
			}
			else
			{
				ZTrackPhpWrapper.instance.AppendCounter(phylumValue, versionValue, screenName,
					classVariableValue, className, familyValue, genus);
			}
		}
		#endregion
	}
}
