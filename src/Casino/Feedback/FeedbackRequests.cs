/*
 * Builds the two feedback calls: one fetches the list of feedback options, and one sends a rating
 * under the parameter "rating".
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Feedback
{
	public class GetFeedbackOptionsRequest : AjaxRequest
	{
		public GetFeedbackOptionsRequest() : base("Feedback_GetFeedbackOptions")
		{
		}
	}

	public class GiveFeedbackRequest : AjaxRequest
	{
		public const string RatingKey = "rating";

		public GiveFeedbackRequest(int rating) : base("Feedback_GiveFeedback")
		{
			AddParameter(RatingKey, rating);
		}
	}
}
