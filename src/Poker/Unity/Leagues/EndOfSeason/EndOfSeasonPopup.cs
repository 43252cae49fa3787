/*
 * Gates and finishes the end-of-season flow for leagues. Each CanDisplay method looks up the
 * cached LeaguesFeature afresh and returns false when it is not loaded, logging to the
 * LeaguesFeature channel. Otherwise each checks one part of the season result: non-empty season
 * performance, rewards with chips or table gifts, or sweepstakes entries whose end time has not
 * passed. FinishEndOfSeasonSummary asks the feature to record the last viewed season performance
 * id, and TrackEndOfSeasonStat sends a counter under the end_of_season kingdom. The display and
 * dismiss hooks return empty event args.
 */
using UnityEngine;
using System;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Leagues;

namespace Wellezo.Poker.Unity.Leagues.EndOfSeason
{
public class EndOfSeasonPopup : Popup
	{
		public UIPanel parentPanel;
		
		public bool CanDisplaySummary()
		{
			LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if(leaguesFeature == null)
			{
				Log.instance.Channel("LeaguesFeature", "EndOfSeasonPopup: No loaded leagues feature. Cannot display summary");
				return false;
			}
			
			if(leaguesFeature.seasonPerformance == null || leaguesFeature.seasonPerformance.Count == 0)
			{
				return false;
			}
			
			return true;
		}
		
		public bool CanDisplayInGameRewards()
		{
			LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if(leaguesFeature == null)
			{
				Log.instance.Channel("LeaguesFeature", "EndOfSeasonPopup: No loaded leagues feature. Cannot display in game rewards");
				return false;
			}
			
			Rewards seasonRewards = leaguesFeature.seasonRewards;
			if(seasonRewards == null)
			{
				return false;
			}
			
			// Any non-zero chip amount, or at least one table gift, is enough to show rewards; for
			// example, 0 chips with a null or empty gift list gives false.
			if(seasonRewards.chips != 0 || (seasonRewards.tableGifts != null && seasonRewards.tableGifts.Count > 0))
			{
				return true;
			}

			return false;
		}

		public bool CanDisplaySweepstakes()
		{
			LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if(leaguesFeature == null)
			{
				Log.instance.Channel("LeaguesFeature", "EndOfSeasonPopup: No loaded leagues feature. Cannot display sweepstakes");
				return false;
			}

			SweepstakesInformation sweepstakesInformation = leaguesFeature.sweepstakesInformation;
			if(sweepstakesInformation == null)
			{
				return false;
			}

			// Entries must be positive and the end time must still lie ahead on the local clock,
			// so an expired sweepstake hides the section even when entries exist.
			return sweepstakesInformation.sweepstakesEntries > 0 && sweepstakesInformation.endTime > DateTime.Now;
		}

		/// <summary>
		/// Does nothing when the feature is not loaded, so the viewed id is not recorded in that
		/// case.
		/// </summary>
		public void FinishEndOfSeasonSummary()
		{
			LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if(leaguesFeature == null)
			{
				return;
			}
			
			leaguesFeature.UpdateLastViewedSeasonPerformanceId();
		}

		protected override PopupDisplayedEventArgs OnDisplayed()
		{
			return PopupDisplayedEventArgs.EmptyInstance;
		}
		
		protected override PopupDismissedEventArgs OnDismissed()
		{
			return PopupDismissedEventArgs.EmptyInstance;
		}
		
		/// <summary>
		/// Here the kingdom is fixed, the caller's phylum takes the fourth argument and element is
		/// empty. Only a missing feature, which leaves the family null, routes the call to
		/// FailedToMakeZTrackCall.
		/// </summary>
		public void TrackEndOfSeasonStat(string phylum, string genus)
		{
			bool ztrackError = false;
			
			string kingdom = "end_of_season";
			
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
			
			string element = string.Empty;
			string box = "leagues";
			string context = "1";
			
			if(ztrackError)
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall(box, context, kingdom, phylum, element, family, genus);
			}
			else
			{
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter(box, context, kingdom, phylum, element, family, genus);
			}
		}
	}
}
