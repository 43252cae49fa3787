/*
 * Fetches the lobby FTUE grant from the server as a feature. It builds the request, checks the
 * response and stores the result in two read-only properties.
 */
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.LobbyFtue
{
	[CasinoFeature(LobbyFtueGetGrantAmount.Name)]
	public class LobbyFtueGetGrantAmount : AjaxFeature
	{
		public const string Name = "LobbyFtueGetGrantAmount";

		private const string GrantSuccessfulKey = "grantSuccessful";
		private const string GrantAmountKey = "grantAmount";

		public bool wasGrantSuccessful { get; private set; }
		public long grantAmount { get; private set; }

		protected override AjaxRequest GetRequest()
		{
			return new LobbyFtueGetGrantAmountRequest();
		}

		protected override bool ValidateResponse(AjaxResponse response)
		{
			if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
			{
				return false;
			}

			return true;
		}

		protected override void HandleFailure(AjaxResponse response)
		{
			// A failed or empty response resets the result to false and zero, yet initialization
			// still finishes as successful. The outcome shows only in wasGrantSuccessful and
			// grantAmount.
			MarkGrantAsUnsuccessful();
			FinishInitialization(true);
		}

		protected override void HandleSuccess(AjaxResponse response)
		{
			wasGrantSuccessful = response.responseData.GetBool(GrantSuccessfulKey);
			grantAmount = response.responseData.GetLong(GrantAmountKey);

			FinishInitialization(true);
		}

		private void MarkGrantAsUnsuccessful()
		{
			wasGrantSuccessful = false;
			grantAmount = 0;
		}
	}
}
