/*
 * Writes a leagues point total into a label once the LeaguesFeature becomes available. It picks
 * the current season's points or the previous season's by useCurrentSeason and formats them as
 * short currency. The feature request starts in Start and its handle is cancelled in OnDestroy.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Leagues;

namespace Wellezo.Poker.Unity.Leagues.EndOfSeason
{
	public class LeaguePointsLabel : Behavior
	{
		public UILabel targetLabel;

		public bool useCurrentSeason;

		/// <summary>
		/// Starts as the empty cancelable so OnDestroy always has an object to call Cancel on, even
		/// if Start never ran.
		/// </summary>
		private ICancelable leaguesFeatureRequest = EmptyCancelable.Instance;

		void Start()
		{
			AssertTrue(this.targetLabel != null, "this.targetLabel was null", "Leagues");

			this.leaguesFeatureRequest = CasinoApp.instance.features.Request<LeaguesFeature>(this.OnLeaguesFeatureInitialized);
		}
		
		void OnDestroy()
		{
			this.leaguesFeatureRequest.Cancel();
		}

		private void OnLeaguesFeatureInitialized(LeaguesFeature leaguesFeature)
		{
			long leaguesPoints = 0;

			if(this.useCurrentSeason)
			{
				leaguesPoints = leaguesFeature.seasonLeaguesPoints;
			}
			else
			{
				// The previous-season value is cast to long so both branches share the same
				// formatting call.
				leaguesPoints = (long)leaguesFeature.previousSeasonLeaguePoints;
			}

			this.targetLabel.text = StringFormatUtility.FormatLongForShortCurrency(leaguesPoints);
		}
	}
}
