/*
 * Supplies the tab strip for the rewards popup: one tab per league point reward level, plus a
 * leading sweepstakes tab when the season has sweepstakes. It reports zero cells until the leagues
 * feature callback sets isInitialized and fires the refresh and initialized events. The selection
 * is kept in selectedTabIndex, which HandleCellsSelected updates and GetTableCellDataAtIndex uses
 * to flag the selected cell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Leagues;

namespace Wellezo.Poker.Unity.Leagues.Ftue
{
	public class RewardsTabsDataSource : DynamicTableDataSource
	{
		public Vector2 cellDimensions;
		public float cellBufferRatio;
		public float nudgeAmount;
		public UIScrollView scrollView;
		public string cellPrefabName;

		private const string TierNameDictionaryKey = "TierName";
		private const string SweepstakesTierNameKey = "leagues.rewardspopup.sweepstakes";
		private const string InGameTierNameKey = "leagues.rewardspopup.tier";

		private bool isInitialized;
		/// <summary>
		/// Defaults to 0, matching GetPreSelectedIndices, so the first tab renders selected before
		/// any click.
		/// </summary>
		private int selectedTabIndex;
		private ICancelable leaguesFeatureRequest = EmptyCancelable.Instance;

		private void Start()
		{
			this.isInitialized = false;
			this.leaguesFeatureRequest = CasinoApp.instance.features.Request<LeaguesFeature>(this.OnLeaguesFeatureInitialized, false);
		}

		private void OnLeaguesFeatureInitialized(LeaguesFeature leaguesFeature)
		{
			this.isInitialized = true;

			// Refresh fires before the initialized event, so the cell count is already non-zero
			// when listeners react to initialization.
			this.FireRefreshEvent();
			this.FireInitializedEvent();
		}

		private void OnDestroy()
		{
			this.leaguesFeatureRequest.Cancel();
		}

		public override bool IsInitialized()
		{
			return this.isInitialized;
		}

		public override bool CanPreSelect()
		{
			return true;
		}

		public override CheckableDictionary GetTableCellDataAtIndex(int index)
		{
			// Unlike GetCellCount, this does not check isInitialized. It only needs the cached
			// feature and treats a missing season as having no sweepstakes.
			LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature == null)
			{
				Singleton<Log>.instance.Error("Could not get a reference to the Leagues Feature");
				return null;
			}

			bool seasonHasSweepstakes = leaguesFeature.season != null && leaguesFeature.season.hasSweepstakes;
			var dictionary = new Dictionary<string, object>();
			
			string tierName;
			// Shifts the numbering so tab labels start at tier 1 in both cases. Example: without
			// sweepstakes, cell 0 becomes tier 1. With sweepstakes, cell 0 is the sweepstakes tab
			// and cell 1 is tier 1.
			int tierIndex = index + (seasonHasSweepstakes ? 0 : 1);
			if (tierIndex == 0)
			{
				tierName = SweepstakesTierNameKey.ZLocalize();
			}
			else
			{
				tierName = InGameTierNameKey.ZLocalize(tierIndex);
			}
			dictionary.Add(RewardsTabsDataSource.TierNameDictionaryKey, tierName);
			// Marks only the tab whose index equals the stored selection.
			dictionary.Add(RewardsTabsDataSource.SelectedCellKey, index == this.selectedTabIndex);

			return new CheckableDictionary(dictionary);
		}

		public override int GetCellCount()
		{
			if (!this.IsInitialized())
			{
				return 0;
			}

			LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature == null)
			{
				Singleton<Log>.instance.Error("Could not get a reference to the Leagues Feature");
				return 0;
			}

			LeaguesSeasonData season = leaguesFeature.season;
			if (season == null)
			{
				Singleton<Log>.instance.Error("There is no current season data in the Leagues Feature");
				return 0;
			}

			// Example: 4 reward levels give 5 tabs with sweepstakes and 4 tabs without.
			return season.leaguePointRewardLevels.Count + (season.hasSweepstakes ? 1 : 0);
		}

		public override Vector2	GetCellDimensions()
		{
			return this.cellDimensions;
		}

		public override string GetCellPrefabName()
		{
			return this.cellPrefabName;
		}

		public override UIScrollView GetScrollView()
		{
			return this.scrollView;
		}

		public override float GetCellBufferRatio()
		{
			return this.cellBufferRatio;
		}

		public override float GetFirstCellPositionNudge()
		{
			return this.nudgeAmount;
		}

		public override HashSet<int> GetPreSelectedIndices()
		{
			return new HashSet<int>()
			{
				0
			};
		}

		public override HashSet<int> GetSelectedIndices()
		{
			return new HashSet<int>()
			{
				this.selectedTabIndex
			};
		}

		/// <summary>
		/// Keeps the first index the set copies out. A null or empty set resets the selection to
		/// the first tab.
		/// </summary>
		public override void HandleCellsSelected(HashSet<int> cellIndices)
		{
			if (cellIndices == null || cellIndices.Count < 1)
			{
				this.selectedTabIndex = 0;
				return;
			}

			int[] array = new int[cellIndices.Count];
			cellIndices.CopyTo(array);
			this.selectedTabIndex = array[0];
		}
	}
}
