/*
 * Holds one feedback choice, read from a server dictionary by its ID, ORDER_ID and DESC entries;
 * missing entries give empty strings and 0.
 */
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Feedback
{
	public class FeedbackOption
	{
		private const string FeedbackIdKey = "ID";
		private const string FeedbackOrderKey = "ORDER_ID";
		private const string DescriptionKey = "DESC";

		public string feedbackId { get; private set; }

		public int feedbackOrder { get; private set; }

		public string feedbackDescription { get; private set; }

		public void SetFromFeedbackDictionary(CheckableDictionary dictionary)
		{
			// A null dictionary is logged and leaves all three properties as they were, which is
			// null and 0 on a new object.
			if(dictionary == null)
			{
				Singleton<Log>.instance.Error("Attempt to initialize FeedbackOption from null data.");
				return;
			}

			feedbackId = dictionary.GetString(FeedbackIdKey, string.Empty);
			feedbackOrder = dictionary.GetInt(FeedbackOrderKey, 0);
			feedbackDescription = dictionary.GetString(DescriptionKey, string.Empty);
		}
	}
}
