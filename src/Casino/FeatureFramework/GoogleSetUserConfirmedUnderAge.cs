/*
 * Sends the request that marks the current account as confirmed under age. The feature holds no
 * data and reports only through initialization whether a successful, non-empty reply came back,
 * logging an error otherwise.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Casino.FeatureFramework
{
	[CasinoFeature("GoogleSetUserConfirmedUnderAge")]
	public class GoogleSetUserConfirmedUnderAge : AjaxFeature
	{
		public const string Name = "GoogleSetUserConfirmedUnderAge";
		
		public GoogleSetUserConfirmedUnderAge ()
		{
		}
		
		protected override AjaxRequest GetRequest ()
		{
			return new SetGoogleAgeUnderLimitRequest();
		}
		
		protected override bool ValidateResponse (AjaxResponse response)
		{
			return AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response);
		}
		
		protected override void HandleSuccess (AjaxResponse response)
		{
			FinishInitialization(true);
		}

		protected override void HandleFailure (AjaxResponse response)
		{
			Singleton<Log>.instance.Error("Could not perform ajaxresponse in GoogleGetUserConfirmedUnderAge.HandleResponse");
			FinishInitialization(false);
		}
	}
}
