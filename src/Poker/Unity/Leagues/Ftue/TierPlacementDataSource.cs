/*
 * Builds a reversed list of league tiers, where a tier is a run of consecutive subtiers sharing a
 * tierName. Each cell holds the tier's name, its badge sprite and a window of subtier slots that
 * marks where the user is placed. Two asynchronous loads must both finish before the source counts
 * as initialized: the leagues feature, which yields tierStartIndices, and the badge atlas from the
 * prefab pool. Whichever arrives second computes the user's cell for GetStartingIndex and fires
 * the initialized event. OnDestroy cancels the feature request and returns the pooled atlas when
 * it can.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Leagues;

namespace Wellezo.Poker.Unity.Leagues.Ftue
{
	public class TierPlacementDataSource : DynamicTableDataSource
	{
		public Vector2	cellDimensions;
		public float cellBufferRatio;
		public float startingVerticalOffset;
		public UIScrollView scrollView;
		public string cellPrefabName;
		/// <summary>
		/// Sets the size of the subtier window. A window spans up to this many subtiers plus one,
		/// because both of its ends are inclusive.
		/// </summary>
		public int maxSubtiersToDisplay;
		/// <summary>
		/// Shown at a window edge that cuts the tier short, in place of the subtier numeral.
		/// </summary>
		public string moreTiersDisplayString;


		private const string PrefixFormat = "{0}{1}";
		private const string PlacedInTierKey = "PlacedInTier";
		private const string TierAtlasKey = "TierAtlas";
		private const string TierImageKey = "TierImage";
		private const string TierNameKey = "TierName";
		private const string SubtierNamePrefix = "SubtierName";
		private const string SubTierEnabledPrefix = "SubtierEnabled";
		private const string LastSubTierEnabledPrefix = "LastSubtierEnabled";
		private const string PlacedInSubtierPrefix = "PlacedInSubtier";
		private const string PlacedInLastSubtierPrefix = "PlacedInLastSubtier";

		private const string TierNameFormat = "leagues.tier.name";

		private bool featureInitialized;
		private bool badgeAtlasLoaded;
		private UIAtlas badgeAtlas;
		private ICancelable leaguesFeatureRequest = EmptyCancelable.Instance;

		/// <summary>
		/// Holds the first subtier index of each tier, in subTiers order. Its count is the cell
		/// count.
		/// </summary>
		private List<int> tierStartIndices;
		/// <summary>
		/// Holds a cell index, not a tier index, for the user's tier. It stays 0 until
		/// CalculateUserTierCell finds a match.
		/// </summary>
		private int userTierIndex;

		private void Start()
		{
			this.featureInitialized = false;
			this.badgeAtlasLoaded = false;
			this.leaguesFeatureRequest = CasinoApp.instance.features.Request<LeaguesFeature>(this.OnLeaguesFeatureInitialized, false);

			// Started right after the feature request. ImageAtlasLoaded receives the result and
			// also handles a null object.
			BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, ScriptableObjectSingleton<LeaguesConfig>.instance.badgeImageAtlas, base.transform, new PrefabLoadedHandler(this.ImageAtlasLoaded));
		}

		private void OnDestroy()
		{
			this.leaguesFeatureRequest.Cancel();
			// The pool may already be gone during teardown; in that case removal and recycling are
			// skipped.
			if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
			{
				BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
				if (this.badgeAtlas != null)
				{
					BehaviorSingleton<PrefabPoolManager>.instance.Recycle(this.badgeAtlas.gameObject);
				}
			}
		}

		public override bool IsInitialized()
		{
			return this.featureInitialized && this.badgeAtlasLoaded;
		}

		public override CheckableDictionary GetTableCellDataAtIndex(int index)
		{
			// Reverses the order so cell 0 holds the last tier. Example with 3 tiers: cell 0 shows
			// tier 2 and cell 2 shows tier 0.
			return this.GenerateDataForTier(this.GetCellCount() - index - 1);
		}

		public override int GetCellCount()
		{
			LeaguesFeature cachedLeaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (cachedLeaguesFeature == null)
			{
				Singleton<Log>.instance.Error("TierPlacementDataSource: GetCellCount called without a loaded LeaguesFeature");
				return 0;
			}

			if (this.tierStartIndices == null)
			{
				Singleton<Log>.instance.Error("TierPlacementDataSource: GetCellCount called with a null tier start indices array");
				return 0;
			}

			return this.tierStartIndices.Count;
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
			return this.startingVerticalOffset;
		}

		public override int GetStartingIndex()
		{
			if (!this.IsInitialized())
			{
				Singleton<Log>.instance.Error("TierPlacementDataSource: GetStartingIndex called before the data source is initialized");
				return 0;
			}
			return this.userTierIndex;
		}

		private void OnLeaguesFeatureInitialized(LeaguesFeature leaguesFeature)
		{
			// With no subtier data, featureInitialized stays false, so the source never reports
			// itself initialized.
			if (leaguesFeature.subTiers == null)
			{
				Singleton<Log>.instance.Error("TierPlacementDataSource: LeaguesFeature has no subtier data");
				return;
			}

			this.GenerateTierStartIndices(leaguesFeature);

			this.featureInitialized = true;
			if (this.IsInitialized())
			{
				this.CalculateUserTierCell();
				this.FireInitializedEvent();
			}
		}

		private void ImageAtlasLoaded(GameObject imageAtlas)
		{
			if (imageAtlas == null)
			{
				Singleton<Log>.instance.Error("TierPlacementDataSource: Unable to load the badge image atlas");
				return;
			}

			this.badgeAtlas = imageAtlas.GetComponent<UIAtlas>();
			if (this.badgeAtlas == null)
			{
				Singleton<Log>.instance.Error("TierPlacementDataSource: Loaded game object does not have a ui atlas");
				// The unusable object goes back to the pool and badgeAtlasLoaded stays false,
				// which keeps the source uninitialized.
				BehaviorSingleton<PrefabPoolManager>.instance.Recycle(imageAtlas);
				return;
			}

			this.badgeAtlasLoaded = true;
			if (this.IsInitialized())
			{
				this.CalculateUserTierCell();
				this.FireInitializedEvent();
			}
		}

		/// <summary>
		/// Records each index where the tier name changes from the previous subtier. Example: names
		/// A, A, B, B, B, C give starts 0, 2 and 5, which makes three tiers.
		/// </summary>
		private void GenerateTierStartIndices(LeaguesFeature leaguesFeature)
		{
			this.tierStartIndices = new List<int>();
			string value = string.Empty;

			for (int i = 0, count = leaguesFeature.subTiers.Count; i < count; i++)
			{
				string tierName = leaguesFeature.subTiers[i].tierName;
				if (tierName != value)
				{
					this.tierStartIndices.Add(i);
					value = tierName;
				}
			}
		}

		private void CalculateUserTierCell()
		{
			LeaguesFeature cachedLeaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (cachedLeaguesFeature == null)
			{
				Singleton<Log>.instance.Error("TierPlacementDataSource: Unable to get a reference to the leagues feature in CalculateUserTierCell");
				return;
			}

			int currentUserTier = cachedLeaguesFeature.currentTier;
			// Looks for the pair of tier starts that bracket currentTier and turns the tier
			// position into a reversed cell index. The right bound is exclusive, so a subtier
			// equal to a start falls into the later pair. The last tier is never checked and the
			// index stays as it was.
			for (int i = 1, count = this.tierStartIndices.Count; i < count; i++)
			{
				int lhs = this.tierStartIndices[i - 1];
				int rhs = this.tierStartIndices[i];
				if (lhs <= currentUserTier && rhs > currentUserTier)
				{
					// Example: with starts 0, 2 and 5 and a current subtier of 3, the pair 2 and 5
					// matches at i = 2. That gives cell 3 - 2 = 1, which GetTableCellDataAtIndex
					// maps back to tier 1.
					this.userTierIndex = count - i;
					return;
				}
			}
		}

		private CheckableDictionary GenerateDataForTier(int tierIndex)
		{
			LeaguesFeature cachedLeaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (cachedLeaguesFeature == null)
			{
				Singleton<Log>.instance.Error("TierPlacementDataSource: GenerateDataForTier called without a loaded LeaguesFeature");
				return null;
			}

			if (cachedLeaguesFeature.subTiers == null)
			{
				Singleton<Log>.instance.Error("TierPlacementDataSource: GenerateDataForTier called, but there is no sub tier data");
				return null;
			}

			// Rebuilds the starts when they are missing, empty, or the last one lies beyond the
			// end of the subtier list.
			if (this.tierStartIndices == null || this.tierStartIndices.Count == 0 || this.tierStartIndices[this.tierStartIndices.Count - 1] > cachedLeaguesFeature.subTiers.Count)
			{
				GenerateTierStartIndices(cachedLeaguesFeature);
			}

			if (tierIndex < 0 || tierIndex >= this.tierStartIndices.Count)
			{
				Singleton<Log>.instance.Error("TierPlacementDataSource: tierIndex={0} is outside range=0:{1}", new object[]
				{
					tierIndex,
					this.tierStartIndices.Count
				});
				return null;
			}

			int currentUserTier = cachedLeaguesFeature.currentTier;
			// A negative current tier falls back to the target tier for the placement marks.
			if (currentUserTier < 0)
			{
				currentUserTier = cachedLeaguesFeature.targetTier;
			}

			int tierStart = this.tierStartIndices[tierIndex];
			// Each tier ends one before the next start, and the final tier runs to the last
			// subtier. Example with starts 0, 2 and 5 and 7 subtiers: tier 1 spans 2 to 4 and tier
			// 2 spans 5 to 6.
			int tierEnd = cachedLeaguesFeature.subTiers.Count - 1;

			// Note: tierIndex here is reversed from index in cell count (Eg tierIndex is count-cellIndex-1)
			if (tierIndex + 1 < this.tierStartIndices.Count)
			{
				tierEnd = this.tierStartIndices[tierIndex + 1] - 1;
			}

			var dictionary = new Dictionary<string, object>();
			// Both the name and the badge come from the tier's last subtier.
			dictionary.Add(TierPlacementDataSource.TierNameKey, TierPlacementDataSource.TierNameFormat.ZLocalize(cachedLeaguesFeature.subTiers[tierEnd].localizedName));

			LeaguesFeature.BadgeImageData badgeImageData = cachedLeaguesFeature.GetImageForSubTier(tierEnd, cachedLeaguesFeature.isUserElite);
			if (badgeImageData == null)
			{
				Singleton<Log>.instance.Error("Badge image data for subtier={0} is null", new object[]
				{
					tierEnd
				});
				return null;
			}

			// The badge must come from the one atlas this source loaded. A sprite from any other
			// atlas makes the whole cell null.
			if (this.badgeAtlas == null || this.badgeAtlas.name != badgeImageData.atlas)
			{
				Singleton<Log>.instance.Error("Badge Image Atlas for subtier={0} doesn't match current badgeAtlas={1}", new object[]
				{
					tierEnd,
					this.badgeAtlas != null ? this.badgeAtlas.name : "null"
				});
				return null;
			}
			dictionary.Add(TierPlacementDataSource.TierAtlasKey, this.badgeAtlas);
			dictionary.Add(TierPlacementDataSource.TierImageKey, badgeImageData.sprite);

			int tierSubTierStart = tierStart;
			// When the user is not in this tier, the window starts at the tier's first subtier and
			// ends at most maxSubtiersToDisplay later.
			int tierSubTierEnd = System.Math.Min(tierEnd, tierStart + this.maxSubtiersToDisplay);
			if (currentUserTier >= tierStart && currentUserTier <= tierEnd)
			{
				if (tierSubTierEnd < tierEnd)
				{
					// The tier has more subtiers than what we want to display so we will want to center our display
					// around the users current tier
					int subtiersAround = this.maxSubtiersToDisplay / 2;
					// Example: tier 0..9, max 4, user at 7. around = 4/2 = 2, so
					// the window becomes 5..9.
					tierSubTierStart = System.Math.Max(tierStart, currentUserTier - subtiersAround);
					tierSubTierEnd = System.Math.Min(tierEnd, tierSubTierStart + this.maxSubtiersToDisplay);
				}

				// We've found the users current tier so mark it
				dictionary.Add(TierPlacementDataSource.PlacedInTierKey, true);

				string prefix = string.Empty;
				// The "last subtier" placement prefix is chosen when the user is on the tier's
				// first subtier.
				if (currentUserTier == tierStart)
				{
					prefix = TierPlacementDataSource.PlacedInLastSubtierPrefix;
				}
				else
				{
					prefix = TierPlacementDataSource.PlacedInSubtierPrefix;
				}

				// The placement suffix counts back from the window's end, while the enabled and
				// name slots count forward from its start. Example: a window of 5 to 9 with the
				// user at 7 gives PlacedInSubtier2.
				string key = string.Format(TierPlacementDataSource.PrefixFormat, prefix, tierSubTierEnd - currentUserTier);
				dictionary.Add(key, true);
			}

			for (int i = tierSubTierStart; i <= tierSubTierEnd; i++)
			{
				string prefix = TierPlacementDataSource.SubTierEnabledPrefix;
				if (i == tierEnd)
				{
					// The tier's final subtier gets its own enabled prefix. It appears only when
					// the window reaches tierEnd.
					prefix = TierPlacementDataSource.LastSubTierEnabledPrefix;
				}

				string enabledKey = string.Format(TierPlacementDataSource.PrefixFormat, prefix, i - tierSubTierStart);
				dictionary.Add(enabledKey, true);

				string subtierDisplayString = null;
				// A window edge that is not also a tier edge shows the more-tiers text. Other
				// slots show their 1-based position within the tier, converted by
				// ConvertToRomanNumeral. Example: for a tier of 0 to 9 with a window of 5 to 9,
				// slot 0 shows the more-tiers text and slots 1 to 4 show positions 7 to 10.
				if ((i == tierSubTierStart && i != tierStart) || (i == tierSubTierEnd && i != tierEnd))
				{
					subtierDisplayString = this.moreTiersDisplayString;
				}
				else
				{
					subtierDisplayString = (i - tierStart + 1).ConvertToRomanNumeral();
				}

				string subtierNameKey = string.Format(TierPlacementDataSource.PrefixFormat, SubtierNamePrefix, i - tierSubTierStart);
				dictionary.Add(subtierNameKey, subtierDisplayString);
			}
			return new CheckableDictionary(dictionary);
		}
	}
}
