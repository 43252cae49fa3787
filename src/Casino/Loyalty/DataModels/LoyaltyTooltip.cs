/*
 * Holds the header, text, button label and button action of a loyalty tooltip, read from a nested
 * dictionary. Both constructors produce an instance even without data. AccumulationMethod and
 * SupportedBenefit build one from whatever their "tooltip" lookup returns.
 */
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Loyalty.DataModels
{
	public class LoyaltyTooltip
	{
		public string tooltipIdentifier { get; private set; }
		public string tooltipHeader { get; private set; }
		public string tooltipText { get; private set; }
		public string tooltipButtonText { get; private set; }
		public string tooltipButtonAction { get; private set; }

		/// <summary>
		/// Name of the nested dictionary this tooltip is read from; AccumulationMethod and
		/// SupportedBenefit pass the literal "tooltip" rather than this constant, so the two must
		/// stay equal.
		/// </summary>
		public const string TooltipDictionaryKey = "tooltip";
		public const string TooltipIdentifierKey = "tooltipIdentifier";
		public const string TooltipHeaderTextKey = "tooltipHeader";
		public const string TooltipTextKey = "tooltipText";
		public const string TooltipButtonTextKey = "tooltipButtonText";
		public const string TooltipButtonActionKey = "tooltipButtonAction";

		public LoyaltyTooltip ()
		{
			this.SetDefaultValues();
		}

		public LoyaltyTooltip (CheckableDictionary tooltipData)
		{
			// Unlike the other loyalty models, a null dictionary is not logged; it just yields
			// empty strings.
			if(tooltipData == null)
			{
				this.SetDefaultValues();
				return;
			}

			this.tooltipIdentifier = tooltipData.GetString(TooltipIdentifierKey, string.Empty);
			this.tooltipHeader = tooltipData.GetString(TooltipHeaderTextKey, string.Empty);
			this.tooltipText = tooltipData.GetString(TooltipTextKey, string.Empty);
			this.tooltipButtonText = tooltipData.GetString(TooltipButtonTextKey, string.Empty);
			this.tooltipButtonAction = tooltipData.GetString(TooltipButtonActionKey, string.Empty);
		}

		private void SetDefaultValues()
		{
			this.tooltipIdentifier = string.Empty;
			this.tooltipHeader = string.Empty;
			this.tooltipText = string.Empty;
			this.tooltipButtonText = string.Empty;
			this.tooltipButtonAction = string.Empty;
		}
	}
}
