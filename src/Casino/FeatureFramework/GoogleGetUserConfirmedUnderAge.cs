/*
 * Asks the server whether the current account's under-age key is set and keeps the answer for
 * GetKeyIsSet. A reply counts only if it succeeded with non-empty data. Either outcome ends
 * initialization, and a failure first logs an error.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Casino.FeatureFramework
{
	public class GetIsUserAgeGatedRequest : AjaxRequest
	{
		public GetIsUserAgeGatedRequest() : base("GoogleGetUserConfirmedUnderAge")
		{
		}
	}
	
	public class SetGoogleAgeUnderLimitRequest : AjaxRequest
	{
		public SetGoogleAgeUnderLimitRequest () : base("GoogleSetUserConfirmedUnderAge")
		{
		}
	}
	
	[CasinoFeature("GoogleGetUserConfirmedUnderAge")]
	public class GoogleGetUserConfirmedUnderAge : AjaxFeature
	{
		public const string Name = "GoogleGetUserConfirmedUnderAge";
		const string ResponseKey = "keyIsSet";
		/// <summary>
		/// Stays false until a valid reply arrives, and also when the reply lacks the keyIsSet
		/// entry.
		/// </summary>
		bool keyIsSet = false;
		
		public GoogleGetUserConfirmedUnderAge ()
		{
		}
		
		protected override AjaxRequest GetRequest ()
		{		
			return new GetIsUserAgeGatedRequest();
		}
		
		protected override bool ValidateResponse (AjaxResponse response)
		{
			return AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response);
		}
		
		protected override void HandleSuccess (AjaxResponse response)
		{
			keyIsSet = response.responseData.GetBool(ResponseKey, false);
			FinishInitialization(true);
		}

		protected override void HandleFailure (AjaxResponse response)
		{
			Singleton<Log>.instance.Error("Could not perform ajaxresponse in GoogleGetUserConfirmedUnderAge.HandleResponse");
			FinishInitialization(false);
		}
		
		public bool GetKeyIsSet()
		{
			return keyIsSet;
		}
	}
}
