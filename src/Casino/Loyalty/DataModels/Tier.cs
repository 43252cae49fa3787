/*
 * Describes one loyalty tier: its index, client id, name, point range, benefits and prefab name,
 * read from a server dictionary. Missing fields take sentinel values: -1 for the index and client
 * id, and 0 for both point bounds. The parameterless constructor and a null dictionary both give a
 * tier that holds only those sentinels. tierBenefits is never null, since every path builds a
 * TierBenefits.
 */
using Wellezo.Core.Util;
using Wellezo.Casino.Utility;
namespace Wellezo.Casino.Loyalty.DataModels
{
	public class Tier
	{
		public const string TierIndexKey = "tierIndex";
		public const string TierClientIdKey = "tierClientId";
		public const string TierNameKey = "tierName";
		public const string TierMinPointsKey = "minPoints";
		public const string TierMaxPointsKey = "maxPoints";
		public const string TierBenefitsKey = "tierBenefits";
		public const string TierPrefabNameKey = "tierAssetName";

		public const int InvalidTierIndex = -1;
		public const int InvalidTierId = -1;
		/// <summary>
		/// Used as the fallback for both bounds, so a tier read without points has a range of 0 to
		/// 0.
		/// </summary>
		public const long InvalidPointsRange = 0;

		public int tierIndex { get; private set; }
		public int tierClientId { get; private set; }
		public string tierName { get; private set; }
		public long minTierPoints { get; private set; }
		public long maxTierPoints { get; private set; }
		public TierBenefits tierBenefits { get; private set; }
		public string tierPrefabName { get; private set; }

		public Tier ()
		{
			this.SetDefaultValues();
		}

		public Tier (CheckableDictionary tierData)
		{
			if(tierData == null)
			{
				Log.instance.Error("Null tierData while trying to initialize a new instance of Tier.");
				this.SetDefaultValues();
				return;
			}
			
			this.tierIndex = tierData.GetInt(TierIndexKey, InvalidTierIndex);
			this.tierClientId = tierData.GetInt(TierClientIdKey, InvalidTierId);
			this.tierName = tierData.GetString(TierNameKey, string.Empty);
			this.minTierPoints = tierData.GetInt64(TierMinPointsKey, InvalidPointsRange);
			this.maxTierPoints = tierData.GetInt64(TierMaxPointsKey, InvalidPointsRange);
			// If the benefits lookup yields null, TierBenefits logs it and keeps an empty benefit
			// map.
			this.tierBenefits = new TierBenefits(tierData.GetDictionaryCheckable<CheckableDictionary>(TierBenefitsKey));
			this.tierPrefabName = tierData.GetString(TierPrefabNameKey, string.Empty);
		}

		private void SetDefaultValues()
		{
			this.tierIndex = InvalidTierIndex;
			this.tierClientId = InvalidTierId;
			this.tierName = string.Empty;
			this.minTierPoints = InvalidPointsRange;
			this.maxTierPoints = InvalidPointsRange;
			this.tierBenefits = new TierBenefits();
			this.tierPrefabName = string.Empty;
		}
	}
}
