/**
 * @class PerformanceDataSource
 *
 * PerformanceDataSource is a behavior controlling the data rendered by the EOS League Performance Bar Graph.
 * This script implements the DynamicTableDataSource class and provides the prefab, dimensions, and data for cells within the bar graph.
 *
 * Cell Prefab:
 * The Cell Prefab contains all the scripts, UI elements, and the PlayMakerFSM Cell Prefab for the cells in the Bar Graph.  The prefab requires a label to populate the cell title (i.e. Week 1), and UISprites for the league icon, league token, and bar.
 *
 * Cell Data:
 * The cell data for the Performance Bar Graph is defined by the following keys.
 *      string "seasonPerformance.Title" - the title of the cell
 *      bool "seasonPerformance.Enabled" - boolean indicator for the cell being active or disabled
 *      int "seasonPerformance.CellHeight" - value in pixels to set the height of the bar
 *      string "seasonPerformance.CellColor" - hex color code to paint the bar (i.e. FAC081)
 *      string "seasonPerformance.CellSprite" - name of the sprite found in the atlas at "seasonPerformance.CellAtlas"
 *      string "seasonPerformance.CellAtlas" - the name of the Atlas containing the sprite "seasonPerformance.CellSprite"
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Leagues;
using UnityEngine;


namespace Wellezo.Poker.Unity.Leagues.EndOfSeason
{
	public class PerformanceDataSource : DynamicTableDataSource
	{
		private const string CellTitleKey = "seasonPerformance.Title";
		private const string CellEnabledKey = "seasonPerformance.Enabled";
		private const string CellHeightKey = "seasonPerformance.CellHeight";
		private const string CellBarColorKey = "seasonPerformance.CellColor";
		private const string CellSpriteKey = "seasonPerformance.CellSprite";
		private const string CellAtlasKey = "seasonPerformance.CellAtlas";
		private const string CellIntervalInactive = "seasonPerformance.IntervalInactive";
		private const string CellTierNameKey = "seasonPerformance.TierName";
		private const string TitleLocKey = "leagues.endofseason.performanceTitle";
		private const string TierNameFormat = "leagues.tier.name";

		public Vector2 cellDimensions;

		public float cellBufferRatio;
		public float startingVerticalOffset;
		public UIScrollView scrollView;
		public string cellPrefabName;
		public int baseBarHeight;
		public int maxBarHeight;
		public int noDataBarHeight;

		private bool featureInitialized = false;

		private ICancelable leaguesFeatureRequest = EmptyCancelable.Instance;
		private UIAtlas badgeAtlas;
		private int maxInterval;

		private void Start()
		{
			featureInitialized = false;
			// Two things load asynchronously here: the feature and the badge atlas. Either
			// callback may finish first.
			leaguesFeatureRequest = CasinoApp.instance.features.Request<LeaguesFeature>(OnLeaguesFeatureInitialized, false);
			PrefabPoolManager.instance.RequestInstance(this, ScriptableObjectSingleton<LeaguesConfig>.instance.badgeImageAtlas, this.transform, ImageAtlasLoaded);
		}

		private void OnDestroy()
		{
			leaguesFeatureRequest.Cancel();

			// The pool manager may already be gone during teardown. In that case the pending
			// request and the atlas are not handed back.
			if (PrefabPoolManager.IsInstanceValid())
			{
				PrefabPoolManager.instance.RemovePrefabRequest(this);
				if (badgeAtlas != null)
				{
					PrefabPoolManager.instance.Recycle(badgeAtlas.gameObject);
				}
			}
		}

		public override bool IsInitialized()
		{
			return featureInitialized;
		}

		/// <summary>
		/// The result is null for a negative index, a feature that is not cached, or a null
		/// performance map. Otherwise a cell always gets a title, a height and a colour.
		/// </summary>
		public override CheckableDictionary GetTableCellDataAtIndex(int index)
		{
			if (index < 0)
			{
				Log.instance.Error("PerformanceDataSource: Index must be a non-negative integer");
				return null;
			}

			LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature == null)
			{
				Log.instance.Error("PerformanceDataSource: GetTableCellDataAtIndex called without a loaded LeaguesFeature");
				return null;
			}

			Dictionary<int, PlayerIntervalStats> seasonPerformance = leaguesFeature.seasonPerformance;
			if (seasonPerformance == null)
			{
				return null;
			}

			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add(CellTitleKey, TitleLocKey.ZLocalize(index + 1));

			// A missing key and a key whose stats do not exist are treated alike. The bar gets the
			// no-data height and the fixed colour, with no badge and no tier name.
			if (!seasonPerformance.ContainsKey(index) || !seasonPerformance[index].statsExist)
			{
				dictionary.Add(CellIntervalInactive, true);
				dictionary.Add(CellHeightKey, noDataBarHeight);
				dictionary.Add(CellBarColorKey, "A05A78");
				
				return new CheckableDictionary(dictionary);
			}

			PlayerIntervalStats intervalStats = seasonPerformance[index];
			int intervalStatsTier = intervalStats.tier;

			// Calculate the bar level based on the user's interval stats tier
			float level = 1f;
			if (leaguesFeature.subTiers != null && leaguesFeature.subTiers.Count > 0)
			{
				// The level is the tier's fraction of the sub-tier count, so with 4 sub-tiers tier
				// 0 gives 0 and tier 3 gives 0.75. The top tier therefore never reaches 1, and
				// tier 0 gets exactly the base height.
				level = (float)intervalStatsTier / (float)leaguesFeature.subTiers.Count;
			}

			// Set bar height and bar color for the interval stats
			if (leaguesFeature.subTiers != null && intervalStatsTier >= 0 && intervalStatsTier < leaguesFeature.subTiers.Count)
			{
				// Lerp clamps level to 0..1 and the cast truncates. For example, base 40, max 200
				// and level 0.75 give 160.
				int barHeight = (int)Mathf.Lerp(baseBarHeight, maxBarHeight, level);
				dictionary.Add(CellHeightKey, barHeight);

				LeaguesSubTierData subTiersData = leaguesFeature.subTiers[intervalStatsTier];
				dictionary.Add(CellBarColorKey, subTiersData.tierColor);
				dictionary.Add(CellEnabledKey, true);
			}
			else
			{
				dictionary.Add(CellIntervalInactive, true);
				dictionary.Add(CellHeightKey, noDataBarHeight);
				dictionary.Add(CellBarColorKey, "A05A78");
			}

			// If the badge cannot be set, the cell falls back to a text tier name. The indexer is
			// used because the key may already be present.
			if (!SetBadgeImageCellData(dictionary, index, intervalStats, seasonPerformance, leaguesFeature, intervalStatsTier))
			{
				dictionary[CellTierNameKey] = leaguesFeature.GetDisplayNameForSubTier(intervalStats.tier, true);
			}

			return new CheckableDictionary(dictionary);
		}

		private bool SetBadgeImageCellData(Dictionary<string, object> cellData, int index, PlayerIntervalStats intervalStats, Dictionary<int, PlayerIntervalStats> seasonPerformance, LeaguesFeature leaguesFeature, int userSubTier)
		{
			if (badgeAtlas == null)
			{
				Log.instance.Error("Badge atlas is not available for subtier={0} and rank={1}", userSubTier, intervalStats.rank);
				return false;
			}

			int previousTier = -1;
			int previousRank = -1;

			// The previous week's tier and rank stay at -1 when week index-1 is absent or has no
			// stats, which includes index 0. The badge lookup receives those -1 values in that
			// case.
			if (seasonPerformance.ContainsKey(index - 1))
			{
				PlayerIntervalStats previousStats = seasonPerformance[index - 1];
				if (previousStats.statsExist)
				{
					previousTier = previousStats.tier;
					previousRank = previousStats.rank;
				}
			}

			LeaguesFeature.BadgeImageData imageData = leaguesFeature.GetImageForSubTier(true, userSubTier, intervalStats.rank, previousTier, previousRank);
			if (imageData == null)
			{
				Log.instance.Error("Badge image data for subtier={0} and rank={1} is null", userSubTier, intervalStats.rank);
				return false;
			}

			// The sprite is only usable if it lives in the one atlas loaded in Start. A badge from
			// any other atlas is rejected and the cell falls back to the tier name.
			if (badgeAtlas.name != imageData.atlas)
			{
				Log.instance.Error("Badge Image Atlas for subtier={0} doesn't match current badgeAtlas={1}", userSubTier, badgeAtlas.name);
				return false;
			}

			// Atlas is already loaded, populate the data
			cellData.Add(CellSpriteKey, imageData.sprite);
			cellData.Add(CellAtlasKey, badgeAtlas);
			return true;
		}

		public override int GetCellCount()
		{
			LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature == null)
			{
				Log.instance.Error("PerformanceDataSource: GetCellCount called without a loaded LeaguesFeature");
				return 0;
			}

			if (leaguesFeature.season == null)
			{
				return 0;
			}

			// There is one cell per season interval, whether or not stats exist for it. Weeks with
			// no stats draw as no-data bars.
			return leaguesFeature.season.totalIntervals;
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
			return startingVerticalOffset;
		}

		private void OnLeaguesFeatureInitialized(LeaguesFeature leaguesFeature)
		{
			featureInitialized = true;

			// The largest week key seen is kept. It stays 0 for a null or empty performance map.
			if (leaguesFeature.seasonPerformance == null || leaguesFeature.seasonPerformance.Count == 0)
			{
				maxInterval = 0;
			}
			else
			{
				foreach (int key in leaguesFeature.seasonPerformance.Keys)
				{
					if (key > maxInterval)
					{
						maxInterval = key;
					}
				}
			}

			// This always fires once the feature has loaded, whether or not the atlas is ready
			// yet. Cells built before the atlas arrives show tier names instead of badges.
			if (IsInitialized())
			{
				FireInitializedEvent();
			}
		}

		private void ImageAtlasLoaded(GameObject imageAtlas)
		{
			if (imageAtlas == null)
			{
				Log.instance.Error("PerformanceDataSource: Unable to load the badge image atlas");
				return;
			}

			badgeAtlas = imageAtlas.GetComponent<UIAtlas>();
			if (badgeAtlas == null)
			{
				Log.instance.Error("PerformanceDataSource: Loaded game object does not have a ui atlas");
				PrefabPoolManager.instance.Recycle(imageAtlas);
				return;
			}

			// This fires a second time when the atlas loads after the feature. A table refresh at
			// that point lets cells pick up their badges.
			if (IsInitialized())
			{
				FireInitializedEvent();
			}
		}
	}
}
