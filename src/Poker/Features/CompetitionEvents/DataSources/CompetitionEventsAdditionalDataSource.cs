/*
 * Holds an event's additional-info title and body text with the dictionary they came from, all
 * fixed at construction.
 */
namespace Wellezo.Poker.Features.CompetitionEvents.DataSources
{
	using Wellezo.Casino.Utility;

	public class CompetitionEventsAdditionalDataSource
	{
		public readonly string additionalInfoTitle;
		public readonly string additionalInfoBodyText;

		public readonly CheckableDictionary rawData;

		public CompetitionEventsAdditionalDataSource(CheckableDictionary rawData, 
			string title,
			string bodyText)
		{
			this.rawData = rawData;
			this.additionalInfoTitle = title;
			this.additionalInfoBodyText = bodyText;
		}
	}
}
