/*
 * Holds one tier's benefit settings as a map from benefit name to a small dictionary, and answers
 * per-benefit queries: whether the benefit is enabled, its multiplier and its percent. Every query
 * falls back to a fixed default instead of failing. An empty name is logged as an error, a missing
 * entry is logged as a warning, and a missing field takes its constant default. benefitDetails is
 * never null after construction, so lookups can run on any instance.
 */
using Wellezo.Core.Util;
using Wellezo.Casino.Utility;
namespace Wellezo.Casino.Loyalty.DataModels
{
	public class TierBenefits
	{
		public int tierClientId { get; private set; }
		public CheckableDictionary benefitDetails { get; private set; }
		
		public const string TierClientIdKey = "tierClientId";
		public const string BenefitDetailsKey = "benefitDetails";
		public const string EnabledKey = "enabled";
		public const string MultiplierKey = "multiplier";
		public const string PercentKey = "percent";
		
		/// <summary>
		/// Fallback for a missing tierClientId key. When the constructor gets null data, or the
		/// parameterless constructor is used, tierClientId stays at the int default of 0 instead.
		/// </summary>
		public const int InvalidTierClientId = 1;
		public const double DefaultMultiplier = 1.0;
		public const double DefaultMultiplierPercent = 0;
		public const bool DefaultEnabledStatus = false;
		
		public TierBenefits ()
		{
			this.benefitDetails = new CheckableDictionary();
		}
		
		public TierBenefits (CheckableDictionary tierBenefitsData)
		{
			if(tierBenefitsData == null)
			{
				Log.instance.Error("Null tierBenefitsData while trying to initialize a new instance of TierBenefits.");
				this.benefitDetails = new CheckableDictionary();
				return;
			}
			
			this.tierClientId = tierBenefitsData.GetInt(TierClientIdKey, InvalidTierClientId);
			this.benefitDetails = tierBenefitsData.GetDictionaryCheckable<CheckableDictionary>(BenefitDetailsKey);

		    // A tier dictionary without benefitDetails still yields an empty map, so the getters
		    // below return defaults rather than dereference null.
		    if ( this.benefitDetails == null )
		    {
		        Log.instance.Error("Null benefit details while trying to initialize a new instance of TierBenefits. Data recieved={0}", tierBenefitsData.ToString());
                this.benefitDetails = new CheckableDictionary();
                return;
            }
		}
		
		public bool IsBenefitEnabledForTier(string benefitName)
		{
			if(string.IsNullOrEmpty(benefitName))
			{
				Log.instance.Error("Invalid benefitName passed to IsBenefitEnabledForTier in TierBenefit");
				return false;
			}
			
			CheckableDictionary benefitDetail = this.benefitDetails.GetDictionaryCheckable<CheckableDictionary>(benefitName);
			
			if(benefitDetail == null)
			{
				Log.instance.Warning("Missing benefitdetails for benefit name={0}. Check the configuration on the backend.", benefitName);
				return false;
			}
			
			// An entry that exists but has no enabled field falls back to false.
			return benefitDetail.GetBool(EnabledKey, DefaultEnabledStatus);
		}
		
		public double GetBenefitMultiplier(string benefitName)
		{
			if(string.IsNullOrEmpty(benefitName))
			{
				Log.instance.Error("Invalid benefitName passed to GetBenefitMultiplier in TierBenefit");
				return DefaultMultiplier;
			}
			
			CheckableDictionary benefitDetail = this.benefitDetails.GetDictionaryCheckable<CheckableDictionary>(benefitName);
			
			if(benefitDetail == null)
			{
				Log.instance.Warning("Missing benefitdetails for benefit name={0}. Check the configuration on the backend.", benefitName);
				return DefaultMultiplier;
			}
			
			// Example: an entry {"multiplier": 2.0} returns 2.0. An entry without a multiplier, or
			// no entry at all, returns 1.0.
			return benefitDetail.GetDouble(MultiplierKey, DefaultMultiplier);
		}
		
		public double GetBenefitMultiplierPercent(string benefitName)
		{
			if(string.IsNullOrEmpty(benefitName))
			{
				Log.instance.Error("Invalid benefitName passed to GetBenefitMultiplierPercent in TierBenefit");
				return DefaultMultiplierPercent;
			}
			
			CheckableDictionary benefitDetail = this.benefitDetails.GetDictionaryCheckable<CheckableDictionary>(benefitName);
			
			if(benefitDetail == null)
			{
				Log.instance.Warning("Missing benefitdetails for benefit name={0}. Check the configuration on the backend.", benefitName);
				return DefaultMultiplierPercent;
			}
			
			// Falls back to 0, whereas the multiplier falls back to 1.
			return benefitDetail.GetDouble(PercentKey, DefaultMultiplierPercent);
		}
	}
}
