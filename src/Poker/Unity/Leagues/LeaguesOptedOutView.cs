/*
 * Backs the screen shown to a user who opted out of leagues, with a button to opt back in. Start
 * records a view stat, and pressing the button shows a spinner over it, records a click and asks
 * the leagues feature to opt in. isOptInRequestInFlight is set when the request goes out and
 * cleared on the response, so OnDestroy knows whether to reset the feature's opt-in handler before
 * the view goes away. The spinner is created on the first press and disposed on destroy.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Poker.Features.Leagues;

namespace Wellezo.Poker.Unity.Leagues
{
	public class LeaguesOptedOutView : Behavior
	{
		public UnityEngine.GameObject optInButton;

		private LoadingSpinner loadingSpinner;
		private bool isOptInRequestInFlight;

		public void Start()
		{
			TrackLeaguesOptInStat("view");
		}

		public void OptInButtonPressed()
		{
			// Created lazily and reused on later presses, so one spinner instance exists per view.
			if (loadingSpinner == null)
			{
				loadingSpinner = new LoadingSpinner(optInButton);
			}
			loadingSpinner.Start();

			TrackLeaguesOptInStat("click");

			LeaguesFeature leaguesFeature = Wellezo.Casino.CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			AssertTrue(leaguesFeature != null, "Failed to get loaded feature LeaguesFeature", "Leagues", "feature", "OptedOut");
			leaguesFeature.OptInOut(true, OnOptInResponse);
			isOptInRequestInFlight = true;
		}

		private void OnOptInResponse(AjaxResponse response)
		{
			isOptInRequestInFlight = false;
			if (loadingSpinner != null)
			{
				loadingSpinner.Stop();
			}
		}

		private void OnDestroy()
		{
			// Only while a request is outstanding is the feature asked to reset its opt-in
			// handler, so a late response is not routed back to this destroyed view.
			if (isOptInRequestInFlight)
			{
				LeaguesFeature leaguesFeature = Wellezo.Casino.CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
				if (leaguesFeature != null)
				{
					leaguesFeature.ResetOptInOutHandler();
				}
			}
			if (loadingSpinner != null)
			{
				loadingSpinner.Dispose();
				loadingSpinner = null;
			}
		}

		/// <summary>
		/// Sends one counter with genus "view" or "click"; the zone group comes from the current
		/// screen, "lobby" or "table", and the tier from the cached feature.
		/// </summary>
		public void TrackLeaguesOptInStat(string genus)
		{
			// {view|click}|leagues|1|{lobby|table}|rejoin_leagues||{bronze|silver|gold|diamond}

			bool skipTrack = false;
			string zoneGroup = null;
			string screen = ScreenManager.instance.GetCurrentScreen();

			if (screen == "LobbyScreen")
			{
				zoneGroup = "lobby";
			}
			else if (ScreenManager.instance.AtTableScreen())
			{
				zoneGroup = "table";
			}
			else
			{
				skipTrack = true; // assert (not a real lobby or table)
			}

			string tier = null;
			LeaguesFeature leaguesFeature = Wellezo.Casino.CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature != null)
			{
				tier = leaguesFeature.tierAsZtrackFamily;
			}
			else
			{
				skipTrack = true; // assert (no feature)
			}

			string ztrackClass = string.Empty;
			string product = "leagues";
			string game = "1";
			string zone = "rejoin_leagues";

			// Any other screen or a missing feature sends the same fields through
			// FailedToMakeZTrackCall instead, with a null zone group or null tier.
			if (skipTrack)
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall(product, game, zoneGroup, zone, ztrackClass, tier, genus, null);
			}
			else
			{
				Wellezo.Casino.Tracking.ZTrack.ZTrackPhpWrapper.instance.AppendCounter(product, game, zoneGroup, zone, ztrackClass, tier, genus, null);
			}
		}
	}
}
