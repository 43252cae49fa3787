/*
 * Shows a leagues rewards popup whose tabs switch between a sweepstakes view and per-tier league
 * point reward views. Start asserts the assigned references and then requests the leagues feature.
 * Until the feature callback runs, DisplayTier refuses to draw. Tab selections from the table view
 * and the feature callback both pass through lastRequestedTier into DisplayTier, which toggles the
 * two reward roots, sets the body text and records a view stat. Views and tab presses are reported
 * through TrackRewardsStat, which tags each event with the current screen and the user's tier
 * family.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Leagues;

namespace Wellezo.Poker.Unity.Leagues.Ftue
{
	public class RewardsPopup : Popup
	{
		private const string TitleLocKey = "leagues.rewardspopup.title";
		private const string SweepstakesSubtitleLocKey = "leagues.rewardspopup.sweepsSubtitle";
		private const string TierSubtitleLocKey = "leagues.rewardspopup.tierSubtitle";

		/// <summary>
		/// Tier 0 is the sweepstakes tab only when the season has sweepstakes. Otherwise tier 0 is
		/// an ordinary point reward tier.
		/// </summary>
		private const int SweepstakesTier = 0;

		public RewardsDataSource inGameDataSource;
		public DynamicTableView tabsTableView;
		public GameObject inGameRewardsRoot;
		public GameObject sweepstakesRewardsRoot;
		public UILabel finePrintLabel;

		private bool isLeaguesFeatureLoaded;
		/// <summary>
		/// Starts at 0, so the first display after the feature loads is tab 0. OnTabSelected writes
		/// this field before DisplayTier checks readiness, so a tab picked before loading is still
		/// shown once the feature arrives.
		/// </summary>
		private int lastRequestedTier;
		/// <summary>
		/// Holds the pending feature request so OnDestroy can cancel it. The empty instance lets
		/// Cancel be called even if Start never ran.
		/// </summary>
		private ICancelable leaguesFeatureRequest = EmptyCancelable.Instance;

		public override void Start()
		{
			Behavior.AssertTrue(titleLabel != null, "RewardsPopup: titleLabel not set", new object[] { "Leagues", "Rewards" });
			Behavior.AssertTrue(bodyLabel != null, "RewardsPopup: bodyLabel not set", new object[] { "Leagues", "Rewards" });
			Behavior.AssertTrue(finePrintLabel != null, "this.finePrintLabel was null", new object[] { "Leagues", "Rewards" });
			Behavior.AssertTrue(inGameDataSource != null, "this.inGameDataSource was null", new object[] { "Leagues", "Rewards" });
			Behavior.AssertTrue(sweepstakesRewardsRoot != null, "this.sweepstakesRewardsRoot was null", new object[] { "Leagues", "Rewards" });
			Behavior.AssertTrue(inGameRewardsRoot != null, "this.inGameRewardsRoot was null", new object[] { "Leagues", "Rewards" });
			Behavior.AssertTrue(tabsTableView != null, "this.tabsTableView was null", new object[] { "Leagues", "Rewards" });

			base.Start();
			this.leaguesFeatureRequest = CasinoApp.instance.features.Request<LeaguesFeature>(this.OnLeaguesFeatureInitialized, false);
			// Selections from the tab table route through OnTabSelected, which decides whether
			// anything changes.
			this.tabsTableView.onCellsSelected += this.OnTabSelected;
		}

		public override void OnDestroy()
		{
			this.leaguesFeatureRequest.Cancel();
		}

		/// <summary>
		/// Callers pass a tab index, not a list index. With sweepstakes the valid range is 0 to the
		/// reward level count; without sweepstakes it is 0 to the count minus one.
		/// </summary>
		public void DisplayTier(int tierToDisplay)
		{
			if (tierToDisplay < 0)
			{
				Singleton<Log>.instance.Error("RewardsPopup: Invalid tier given to OnTierDisplayed. tierToDisplay={0}", new object[] { tierToDisplay });
				return;
			}

			if (!this.isLeaguesFeatureLoaded)
			{
				Singleton<Log>.instance.Error("RewardsPopup: Tried to display a tier before we have loaded the leagues feature");
				return;
			}

			LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature == null)
			{
				Singleton<Log>.instance.Error("RewardsPopup: Tried to get a reference to the LeaguesFeature, but it is not loaded");
				return;
			}

			LeaguesSeasonData season = leaguesFeature.season;
			if (season == null)
			{
				Singleton<Log>.instance.Error("RewardsPopup: Tried to get a reference to the SeasonData, but there is not current Season");
				return;
			}

			// Recorded only after every check passes, so a rejected call leaves the previous tier
			// in place.
			this.lastRequestedTier = tierToDisplay;

			bool seasonHasSweepstakes = leaguesFeature.season.hasSweepstakes;
			bool tierIsSweepstakesTier = (tierToDisplay == SweepstakesTier && seasonHasSweepstakes);

			this.inGameRewardsRoot.SetActive(!tierIsSweepstakesTier);
			this.sweepstakesRewardsRoot.SetActive(tierIsSweepstakesTier);

			if (tierIsSweepstakesTier)
			{
				this.bodyLabel.text = SweepstakesSubtitleLocKey.ZLocalize();
			}
			else
			{
				// Reward levels are read from the end of the list. Example with 5 levels: with
				// sweepstakes, tier 1 reads index 4 and tier 5 reads index 0. Without sweepstakes,
				// tier 0 reads index 4 and tier 4 reads index 0.
				int pointRewardsIndex = season.leaguePointRewardLevels.Count - tierToDisplay - (seasonHasSweepstakes ? 0 : 1);
				long leaguePointAmount = season.leaguePointRewardLevels[pointRewardsIndex];

				string formattedLeaguePointAmount = StringFormatUtility.FormatLongForShortCurrency(leaguePointAmount, false, 1, 0, 0);
				this.bodyLabel.text = TierSubtitleLocKey.ZLocalize(formattedLeaguePointAmount);

				// Hands the raw amount to the in-game reward list so it matches the tier just
				// shown.
				this.inGameDataSource.SetLeaguePointAmount(leaguePointAmount);
			}
			// Reports a view stat on every successful display, including the first one triggered
			// by the feature callback.
			this.SubTierTabDisplayed(tierToDisplay);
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
		/// Fills the title and fine print, then marks the feature loaded and replays the last
		/// requested tier. This is the only place that sets isLeaguesFeatureLoaded, so it is what
		/// unlocks DisplayTier.
		/// </summary>
		private void OnLeaguesFeatureInitialized(LeaguesFeature leaguesFeature)
		{
			LeaguesSeasonData season = leaguesFeature.season;
			if (season == null)
			{
				Singleton<Log>.instance.Error("RankingView: LeaguesFeature has no season data");
				return;
			}

			string leaguePoints = StringFormatUtility.FormatLong(leaguesFeature.seasonLeaguesPoints);
			this.titleLabel.text = TitleLocKey.ZLocalize(leaguePoints);

			// Fine print is keyed by the season number as a string. A season with no entry shows
			// empty text.
			this.finePrintLabel.text = leaguesFeature.legalFinePrintBySeasonId.GetString(season.seasonNumber.ToString(), string.Empty);

			this.isLeaguesFeatureLoaded = true;
			this.DisplayTier(this.lastRequestedTier);
		}

		/// <summary>
		/// Takes the first index copied out of the set, or 0 when the set is null or empty. It
		/// tracks a click and redraws only when that index differs from the current tier, so
		/// reselecting the same tab does nothing.
		/// </summary>
		private void OnTabSelected(HashSet<int> cellIndices)
		{
			int previousTier = this.lastRequestedTier;
			this.lastRequestedTier = 0;
			if (cellIndices != null && cellIndices.Count > 0)
			{
				int[] array = new int[cellIndices.Count];
				cellIndices.CopyTo(array);
				this.lastRequestedTier = array[0];
			}

			if (this.lastRequestedTier != previousTier)
			{
				this.RewardsTabPressed(this.lastRequestedTier);
				this.DisplayTier(this.lastRequestedTier);
			}
		}

		/// <summary>
		/// Tier 0 or below is reported under the "sweepstakes" class; any other tier is reported
		/// under its number.
		/// </summary>
		public void SubTierTabDisplayed(int tier)
		{
			if (tier <= 0)
			{
				this.TrackRewardsStat("sweepstakes", "view");
			}
			else
			{
				this.TrackRewardsStat(tier.ToString(), "view");
			}
		}
	
		public void RewardsTabPressed(int index)
		{
			if (index <= 0)
			{
				this.TrackRewardsStat("sweepstakes", "click");
			}
			else
			{
				this.TrackRewardsStat(index.ToString(), "click");
			}
		}
		/// <summary>
		/// Builds a counter event from a fixed subtype, phylum and position plus the screen and
		/// tier family. If the screen is neither the lobby nor a table, or the feature isn't
		/// cached, the same fields go to FailedToMakeZTrackCall instead, with the missing sub or
		/// family left null.
		/// </summary>
		private void TrackRewardsStat(string className, string genus)
		{
			bool tuiTrackingFailed = false;
			
			string currentScreen = ScreenManager.instance.GetCurrentScreen();
			string sub = null;
			if(currentScreen == "LobbyScreen")
			{
				sub = "lobby";
			}
			else if(ScreenManager.instance.AtTableScreen())
			{
				sub = "table";
			}
			else
			{
				//tui tracking failed
				tuiTrackingFailed = true;
			}
			
			//get the family
			string family = null;
			LeaguesFeature cachedLeaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (cachedLeaguesFeature != null)
			{
				family = cachedLeaguesFeature.tierAsZtrackFamily;
			}
			else
			{
				//leagues feature doesn't exist
				tuiTrackingFailed = true;
			}
			
			string position = "reward_screen";
			string subType = "leagues";
			string phylum = "1";
			
			if (tuiTrackingFailed)
			{
				//can't get tui so report the failed call
				ZTrackPhpWrapper.FailedToMakeZTrackCall(subType, phylum, sub, position, className, family, genus, null);
			}
			else
			{
				//tui is valid so track the normal way
				ZTrackPhpWrapper.instance.AppendCounter(subType, phylum, sub, position, className, family, genus, null, null);
			}
		}
	}
}
