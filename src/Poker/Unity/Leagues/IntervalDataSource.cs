/*
 * Feeds a table of per-interval statistics, with one cell per entry in intervalStats, each holding
 * a localized label and a formatted value. SetInterval supplies the data and drives the table: the
 * first call fires the initialized event and later calls fire a refresh. Rank and chips won come
 * from the interval itself. The other stats come from the leagues feature's reward map, keyed by
 * the interval id. Missing or zero data shows statNotFoundText.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Leagues;

namespace Wellezo.Poker.Unity.Leagues
{
	public class IntervalDataSource : DynamicTableDataSource
	{
		/// <summary>
		/// GetIntervalStat answers Rank and ChipsWon from the interval itself and looks up every
		/// other stat in the interval rewards.
		/// </summary>
		public enum IntervalStat	// IMPORTANT: The order of the stats are important to keep the shaders and prefabs working as expected
		{
			Rank = 0,
			ChipsWon = 1,
			ChipsEarned = 2,
			LeaguePointsEarned = 3,
			ExperienceEarned = 4
		}

		[System.Serializable]
		public class IntervalStatToLocKey
		{
			public IntervalStat stat;
			public string locKey;
		}

		public Vector2 cellDimensions;
		public float cellBufferRatio;
		public float startingVerticalOffset;
		public UIScrollView scrollView;
		public string cellPrefabName;
		public string statNotFoundText = "-";
		/// <summary>
		/// Sets which cells appear and in what order. The cell count is this array's length.
		/// </summary>
		public IntervalStat[] intervalStats;
		/// <summary>
		/// Every stat listed in intervalStats needs an entry here, or its cell data comes back
		/// null.
		/// </summary>
		public IntervalStatToLocKey[] localizationMap;

		private const int AbbreviatedNumberDecimals = 0;
		private const int AbbreviatedNumberWholeDigits = 4;
		private const int AbbreviatedNumberMinThreshold = 4;
		/// <summary>
		/// A reward that formats to exactly this text is treated as no reward and shown as
		/// statNotFoundText.
		/// </summary>
		private const string NoReward = "0";

		private const string StatLabelKey = "newInterval.key";
		private const string StatValueKey = "newInterval.value";

		private bool isInitialized;
		private PlayerIntervalStats interval;

		/// <summary>
		/// May be given null, in which case every cell shows its label with statNotFoundText as the
		/// value.
		/// </summary>
		public void SetInterval(PlayerIntervalStats interval)
		{
			this.interval = interval;
			if (this.IsInitialized())
			{
				this.FireRefreshEvent();
			}
			else
			{
				this.isInitialized = true;
				this.FireInitializedEvent();
			}
		}

		public override bool IsInitialized()
		{
			return this.isInitialized;
		}

		public override CheckableDictionary GetTableCellDataAtIndex(int index)
		{
			if (index < 0)
			{
				Singleton<Log>.instance.Error("IntervalDataSource: Index must be a non-negative integer");
				return null;
			}

			LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature == null)
			{
				Singleton<Log>.instance.Error("IntervalDataSource: GetTableCellDataAtIndex called without a loaded LeaguesFeature");
				return null;
			}

			// Negative indices are rejected above. The upper bound is checked inside
			// GetIntervalStat.
			return this.GetIntervalStat(leaguesFeature: leaguesFeature, statIndex: index);
		}

		public override int GetCellCount()
		{
			LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature == null)
			{
				Singleton<Log>.instance.Error("IntervalDataSource: GetCellCount called without a loaded LeaguesFeature");
				return 0;
			}

			// Counts the configured stats even before an interval is set. Those cells then show
			// statNotFoundText.
			return this.intervalStats.Length;
		}

		public override Vector2 GetCellDimensions()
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
			return this.startingVerticalOffset;
		}

		private CheckableDictionary GetIntervalStat(LeaguesFeature leaguesFeature, int statIndex)
		{
			if (statIndex < 0 || statIndex >= this.intervalStats.Length)
			{
				Singleton<Log>.instance.Error("IntervalDataSource: index={0} not within bounds=0:{1} for GetIntervalStat", new object[]
				{
					statIndex,
					this.intervalStats.Length - 1
				});
				return null;
			}

			IntervalStat intervalStat = this.intervalStats[statIndex];
			var dictionary = new Dictionary<string, object>();

			bool localeSuccess = false;
			foreach (IntervalStatToLocKey localizeMapping in localizationMap)
			{
				if (localizeMapping.stat == intervalStat)
				{
					localeSuccess = true;
					dictionary.Add(StatLabelKey, localizeMapping.locKey.ZLocalize());
				}
			}
			if (!localeSuccess)
			{
				Singleton<Log>.instance.Error("No localizable stat name found in the localizationMap for stat={0}", new object[]
				{
					intervalStat
				});
				return null;
			}

			// Checked after the label is added, so empty cells still show the stat name.
			if (this.interval == null || !interval.statsExist)
			{
				dictionary.Add(StatValueKey, statNotFoundText);
				return new CheckableDictionary(dictionary);
			}

			if (intervalStat == IntervalStat.Rank)
			{
				// Rank is stored zero-based, so a stored 0 displays as 1.
				dictionary.Add(StatValueKey, StringFormatUtility.FormatUint((uint)(this.interval.rank + 1)));	//non zero index
				return new CheckableDictionary(dictionary);
			}

			if (intervalStat == IntervalStat.ChipsWon)
			{
				string chipsWon = StringFormatUtility.FormatLongForShortCurrency((long)this.interval.score, true, AbbreviatedNumberDecimals, AbbreviatedNumberWholeDigits, AbbreviatedNumberMinThreshold);
				dictionary.Add(StatValueKey, chipsWon);
				return new CheckableDictionary(dictionary);
			}

			// Rewards are keyed by the interval id as a string. An interval without an entry shows
			// statNotFoundText for chips earned, league points and experience.
			if (leaguesFeature.intervalRewards == null || !leaguesFeature.intervalRewards.ContainsKey( this.interval.intervalId.ToString()))
			{
				dictionary.Add(StatValueKey, statNotFoundText);
				return new CheckableDictionary(dictionary);
			}

			// From this point forward, all intervalStats after ChipsWon use interval rewards. We can grab that information once here!
			Rewards intervalRewards = leaguesFeature.intervalRewards[this.interval.intervalId.ToString()];
			string rewardValue = string.Empty;
			switch (intervalStat)
			{
			case IntervalStat.ChipsEarned:
				rewardValue = StringFormatUtility.FormatLongForShortCurrency(intervalRewards.chips, true, AbbreviatedNumberDecimals, AbbreviatedNumberWholeDigits, AbbreviatedNumberMinThreshold);
				break;

			case IntervalStat.LeaguePointsEarned:
				rewardValue = StringFormatUtility.FormatLongForShortCurrency(intervalRewards.leaguesPoints, false, AbbreviatedNumberDecimals, AbbreviatedNumberWholeDigits, AbbreviatedNumberMinThreshold);
				break;

			case IntervalStat.ExperienceEarned:
				rewardValue = StringFormatUtility.FormatLongForShortCurrency(intervalRewards.experiencePoints, false, AbbreviatedNumberDecimals, AbbreviatedNumberWholeDigits, AbbreviatedNumberMinThreshold);
				break;

			// Reached only for a stat value outside the handled set, which makes the cell null.
			default:
				Singleton<Log>.instance.Error("Unknown intervalStat={0}", new object[]
				{
					intervalStat
				});
				return null;
			}

			// Example: chips earned that format to "0" show statNotFoundText rather than 0.
			if (string.IsNullOrEmpty(rewardValue) || rewardValue == NoReward)
			{
				dictionary.Add(StatValueKey, statNotFoundText);
			}
			else
			{
				dictionary.Add(StatValueKey, rewardValue);
			}

			return new CheckableDictionary(dictionary);
		}
	}	
}
