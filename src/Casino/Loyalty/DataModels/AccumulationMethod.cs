/*
 * Builds one loyalty accumulation method from an identifier and its server dictionary, copying
 * display strings and a nested tooltip. Bad input is logged and replaced with empty defaults
 * rather than rejected. tooltip is set to a new LoyaltyTooltip on every path, so it is never null.
 */
using System;
using Wellezo.Core.Util;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Loyalty.DataModels
{
	public class AccumulationMethod
	{
		public string accumulationIdentifier { get; private set; }
		public string accumulationLocalizedName { get; private set; }
		public string cellText { get; private set; }
		public LoyaltyTooltip tooltip { get; private set; }
		public string atlasName { get; private set; }
		public string spriteName { get; private set; }

		public const string AccumulationLocalizedNameKey = "localizedName";
		public const string CellTextKey = "cellText";
		public const string AtlasNameKey = "atlasName";
		public const string SpriteNameKey = "spriteName";

		public AccumulationMethod (string accumulationIdentifier, CheckableDictionary accumulationMethodData)
		{
			// The identifier is checked first, so an empty identifier wins over null data and the
			// data is never read.
			if(string.IsNullOrEmpty(accumulationIdentifier))
			{
				Log.instance.Error("Null or empty accumulationIdentifier while trying to initialize a new instance of AccumulationMethod.");
				this.SetDefaultValues();
				return;
			}

			if(accumulationMethodData == null)
			{
				Log.instance.Error("Null acuumulationMethodData while trying to initialize a new instance of AccumulationMethod.");
				this.SetDefaultValues();
				return;
			}

			this.accumulationIdentifier = accumulationIdentifier;
			this.accumulationLocalizedName = accumulationMethodData.GetString(AccumulationLocalizedNameKey, String.Empty);
			this.cellText = accumulationMethodData.GetString(CellTextKey, String.Empty);
			// The literal "tooltip" matches LoyaltyTooltip.TooltipDictionaryKey; if the lookup
			// yields null, LoyaltyTooltip falls back to empty strings.
			this.tooltip = new LoyaltyTooltip( accumulationMethodData.GetDictionaryCheckable<CheckableDictionary>( "tooltip" ) );
			this.atlasName = accumulationMethodData.GetString(AtlasNameKey, String.Empty);
			this.spriteName = accumulationMethodData.GetString(SpriteNameKey, String.Empty);
		}

		/// <summary>
		/// Also used when the identifier is invalid, so a defaulted instance has an empty
		/// accumulationIdentifier and all display strings empty.
		/// </summary>
		private void SetDefaultValues()
		{
			this.accumulationIdentifier = String.Empty;
			this.accumulationLocalizedName = String.Empty;
			this.cellText = String.Empty;
			this.atlasName = String.Empty;
			this.spriteName = String.Empty;
			this.tooltip = new LoyaltyTooltip();
		}
	}
}
