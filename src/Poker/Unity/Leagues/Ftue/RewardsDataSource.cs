/*
 * Supplies a dynamic table with prize cells, each holding an image URL and a translated name, for
 * one reward type chosen in the inspector. Start requests the leagues feature. Its callback marks
 * the source initialized, builds eligiblePrizes, and then fires the initialized event. For in-game
 * prizes the list depends on a league point amount pushed in through SetLeaguePointAmount. Once
 * initialized, that call rebuilds the list and fires a refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Leagues;

namespace Wellezo.Poker.Unity.Leagues.Ftue
{
    public class RewardsDataSource : DynamicTableDataSource
    {
        /// <summary>
        /// Selects which list UpdateAvailablePrizes builds: the season's single grand prize, its
        /// sweepstakes prize list, or the prizes for leaguePointAmount.
        /// </summary>
        public enum RewardType
        {
            SweepstakesGrandPrize,
            SweepstakesPrize,
            InGamePrize,
        }

		/// <summary>
		/// These are the keys of each cell dictionary built in GetTableCellDataAtIndex.
		/// </summary>
		public const string ImageKey = "RewardImage";                   // string
		public const string NameKey = "RewardName"; 					// string

		public Vector2 cellDimensions;

		[Range(0.0f, 1.0f)]
		public float cellBufferRatio;

		public float nudgeAmount;

		public UIScrollView scrollView;

		public RewardType rewardType;

		public string cellPrefabName;
		
		private ICancelable leaguesFeatureRequest = EmptyCancelable.Instance;
		
		/// <summary>
		/// Used only for InGamePrize. It is 0 until SetLeaguePointAmount runs, so a list built at
		/// initialization before that call uses zero points.
		/// </summary>
		private long leaguePointAmount;
		/// <summary>
		/// Null until the first successful UpdateAvailablePrizes. For SweepstakesPrize it refers to
		/// the season's own list object.
		/// </summary>
		private List<LeaguesSeasonData.PrizeData> eligiblePrizes;
		
		private bool isInitialized;

		private void Start()
		{
			isInitialized = false;
			leaguesFeatureRequest = CasinoApp.instance.features.Request<LeaguesFeature>(OnLeaguesFeatureInitialized, false);
		}

		private void OnDestroy()
		{
			leaguesFeatureRequest.Cancel();
		}

		public override bool IsInitialized()
		{
			return isInitialized;
		}

		/// <summary>
		/// Checks run in order: the list exists, the index is in range, the feature is cached, and
		/// the entry is non-null. Any failure returns null.
		/// </summary>
		public override CheckableDictionary GetTableCellDataAtIndex(int index)
		{
			if (eligiblePrizes == null)
			{
				Log.instance.Error("RewardsDataSource: GetTableCellDataAtIndex called with no eligible prize list");
				return null;
			}
			
			if (index < 0 || index >= eligiblePrizes.Count)
			{
				Log.instance.Error("RewardsDataSource: invalid index={0}", index);
				return null;
			}
			
			LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature == null)
			{
				Log.instance.Error("RewardsDataSource: GetTableCellDataAtIndex called without a loaded LeaguesFeature");
				return null;
			}

			var prize = eligiblePrizes[index];
			if (prize == null)
			{
				return null;
			}
			
			return new CheckableDictionary(new Dictionary<string, object>
			{
				{ ImageKey, prize.imageUrl },
				{ NameKey, prize.translatedName }
			});
		}

		/// <summary>
		/// Returns zero when the feature is missing or the list is not built. For the grand prize
		/// type it returns 1.
		/// </summary>
		public override int GetCellCount()
		{
			LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature == null)
			{
				Log.instance.Error("RewardsDataSource: GetCellCount called without a loaded LeaguesFeature");
				return 0;
			}
			
			if (eligiblePrizes == null)
			{
				Log.instance.Error("RewardsDataSource: GetCellCount called before we've generated eligiblePrizes");
				return 0;
			}
			
			return eligiblePrizes.Count;
		}

		public override Vector2 GetCellDimensions()
		{
			return cellDimensions;
		}

		public override string GetCellPrefabName()
		{
			return cellPrefabName;
		}

		public override UIScrollView GetScrollView()
		{
			return scrollView;
		}

		public override float GetCellBufferRatio()
		{
			return cellBufferRatio;
		}

		public override float GetFirstCellPositionNudge()
		{
			return nudgeAmount;
		}
		
		// Public Methods
		public void SetLeaguePointAmount(long leaguePointAmount)
		{
			if (rewardType != RewardType.InGamePrize)
			{
				Log.instance.Warning("RewardsDataSource: Setting LeaguePointAmount only valid for in game prizes");
				return;
			}

			this.leaguePointAmount = leaguePointAmount;
			
			// Before initialization the amount is only stored. OnLeaguesFeatureInitialized later
			// builds the list from the stored value.
			if (IsInitialized())
			{
				UpdateAvailablePrizes();
			}
		}
		
		// Event Handlers
		private void OnLeaguesFeatureInitialized(LeaguesFeature leaguesFeature)
		{
			// The flag is set before UpdateAvailablePrizes, so that call also fires a refresh
			// event, which comes before the initialized event below.
			isInitialized = true;
			UpdateAvailablePrizes();
			FireInitializedEvent();
		}

		public void UpdateAvailablePrizes()
		{
			var leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>();
			if (leaguesFeature == null || leaguesFeature.season == null)
			{
				Log.instance.Error("RewardsDataSource: Tried to update available prizes, but leaguesFeature is null");
				// On this path eligiblePrizes keeps its previous value, which may still be null.
				return;
			}
			
			switch (rewardType)
			{
				case RewardType.SweepstakesGrandPrize:
					// Wraps the single grand prize in a one-element list. If the season has none,
					// the list holds one null entry, whose cell data comes back null.
					eligiblePrizes = new List<LeaguesSeasonData.PrizeData>();
					eligiblePrizes.Add(leaguesFeature.season.sweepstakesGrandPrize);
					break;
				case RewardType.SweepstakesPrize:
					// If the season's list is null, GetCellCount logs an error and returns 0.
					eligiblePrizes = leaguesFeature.season.sweepstakesPrizes;
                    break;
				case RewardType.InGamePrize:
					eligiblePrizes = leaguesFeature.season.GetPrizeDataForLeaguePoints(leaguePointAmount);
                    break;
				default:
					Log.instance.Error("RewardsDataSource: Unknown reward type");
					eligiblePrizes = new List<LeaguesSeasonData.PrizeData>();
                    break;
			}

			// Before initialization no refresh is fired. The initialized event covers the first
			// build.
			if (IsInitialized())
			{
				FireRefreshEvent();
			}
		}
	}
}
