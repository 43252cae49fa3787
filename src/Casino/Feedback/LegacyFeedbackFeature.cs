/*
 * Loads the feedback options from the server and exposes them as FeedbackOption objects in
 * feedBackOptionList. A reply is accepted only if it succeeded and has a non-empty FeedbackOptions
 * array. Initialization reports success either way, so after a failed load the list is null and
 * callers must check for that.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Feedback
{
	[CasinoFeature("LegacyFeedbackFeature")]
	public class LegacyFeedbackFeature : AjaxFeature 
	{
		public const string Name = "LegacyFeedbackFeature";
        public const string ResultsKey = "FeedbackOptions";

		public CheckableList feedBackOptionList { get; private set; }

		protected override void Init ()
		{
			base.Init();

			feedBackOptionList = null;
		}

		protected override AjaxRequest GetRequest ()
		{
			return new GetFeedbackOptionsRequest();
		}

		protected override bool ValidateResponse (AjaxResponse response)
		{
			if(!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
			{
				return false;
			}
			
			CheckableList feedbackOptions = response.responseData.GetArrayCheckable<CheckableList>(ResultsKey);
			if(feedbackOptions == null || 0 >= feedbackOptions.Count)
			{
				return false;
			}
			
			return true;
		}

		protected override void HandleFailure (AjaxResponse response)
		{
			Singleton<Log>.instance.Error("Received invalid value for responsekey={0} feedBackOptionList=null", ResultsKey);
            FinishInitialization(true);
		}

		protected override void HandleSuccess (AjaxResponse response)
		{
			CheckableList responseList = response.responseData.GetArrayCheckable<CheckableList>(ResultsKey);
			IList<object> feedbackList = new List<object>();
			for(int i = 0, count = responseList.Count; i < count; i++)
			{
				FeedbackOption option = new FeedbackOption();
				// If this entry comes back null, SetFromFeedbackDictionary logs it and the option
				// keeps null fields.
				CheckableDictionary feedbackDictionary = responseList.GetDictionaryCheckable<CheckableDictionary>(i);
				option.SetFromFeedbackDictionary(feedbackDictionary);
				// Inserting at i appends, since the list holds exactly i items at this point, so
				// the options keep the server's order.
				feedbackList.Insert(i, option);
			}

			feedBackOptionList = new CheckableList(feedbackList);
			FinishInitialization(true);
		}
	}

}
