/*
 * Builds one supported loyalty benefit from its identifier and server dictionary: the localized
 * name, cell text, atlas and sprite names, and a nested tooltip. Invalid input is logged and
 * replaced with empty defaults. tooltip is always a new LoyaltyTooltip, so it is never null.
 */
using System;
using Wellezo.Core.Util;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Loyalty.DataModels
{
	public class SupportedBenefit
	{
		public string benefitIdentifier { get; private set; }
		public string benefitLocalizedName { get; private set; }
		public string benefitMultiplierText { get; private set; }
		public string benefitCellText { get; private set; }
        public LoyaltyTooltip tooltip { get; private set; }
        public string benefitAtlasName { get; private set; }
        public string benefitSpriteName { get; private set; }

		public const string BenefitLocalizedNameKey = "localizedName";
		public const string BenefitCellTextKey = "cellText";
        public const string BenefitAtlasKey = "atlasName";
        public const string BenefitSpriteKey = "spriteName";
		
		public SupportedBenefit (string benefitIdentifier, CheckableDictionary benefitsData)
		{
			// The identifier is checked before the data, so an empty identifier yields defaults
			// even when the dictionary is valid.
			if(string.IsNullOrEmpty(benefitIdentifier))
			{
				Log.instance.Error("Null or empty benefitIdentifier while trying to initialize a new instance of SupportedBenefit.");
				this.SetDefaultValues();
				return;
			}
			
			if(benefitsData == null)
			{
				Log.instance.Error("Null benefitsData while trying to initialize a new instance of SupportedBenefit.");
				this.SetDefaultValues();
				return;
			}

			this.benefitIdentifier = benefitIdentifier;
			// Each string passes String.Empty as its fallback. The keys match the ones
			// AccumulationMethod uses, so both read the same shape of dictionary.
			this.benefitLocalizedName = benefitsData.GetString(BenefitLocalizedNameKey, String.Empty);
            this.benefitAtlasName = benefitsData.GetString(BenefitAtlasKey, String.Empty);
            this.benefitSpriteName = benefitsData.GetString(BenefitSpriteKey, String.Empty);
			this.benefitCellText = benefitsData.GetString(BenefitCellTextKey, String.Empty);
            // If the "tooltip" lookup yields null, this still creates a LoyaltyTooltip, with empty
            // strings.
            this.tooltip = new LoyaltyTooltip( benefitsData.GetDictionaryCheckable<CheckableDictionary>( "tooltip" ) );
		}

		private void SetDefaultValues()
		{
			this.benefitIdentifier = String.Empty;
			this.benefitLocalizedName = String.Empty;
            this.benefitAtlasName = String.Empty;
            this.benefitSpriteName = String.Empty;
			this.benefitCellText = String.Empty;
		    this.tooltip = new LoyaltyTooltip();
		}
	}
}
