/*
 * Claims a replacement lucky bonus grant from the server and reports the result through
 * lobbyFtueBonusGranted. GrantLobbyFtueBonus keeps the request in flight so that Dispose can
 * cancel it, and both handlers clear it. Validation sends a reply whose grantSuccessful is false
 * or missing to the failure handler, which resets the state and reports (false, 0). The success
 * path also marks the appEntryGrantPopup key as seen on the cached FtueFeature when that feature
 * exists.
 */
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Features.Ftue;
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.LuckyBonus
{
	[CasinoFeature("LuckyBonusReplacementGrant")]
	public class LuckyBonusReplacementGrant : InstantFeature
	{
		public delegate void LobbyFtueGrantHandler(bool wasGrantSuccessful, long grantAmount);

		public const string Name = "LuckyBonusReplacementGrant";

		private const string GrantSuccessfulKey = "grantSuccessful";

		private const string GrantAmountKey = "grantAmount";

		private ReplacementGrantRequest replacementGrantRequest;

		public bool wasGrantSuccessful
		{
			get;
			private set;
		}

		public long grantAmount
		{
			get;
			private set;
		}

		public event LobbyFtueGrantHandler lobbyFtueBonusGranted;

		protected override void Init()
		{
			// Resets the success flag and amount before base initialization, so they read false
			// and 0 until a grant reply arrives.
			MarkGrantAsUnsuccessful();
			base.Init();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && replacementGrantRequest != null)
			{
				replacementGrantRequest.Cancel();
			}
			base.Dispose(disposing);
		}

		public void GrantLobbyFtueBonus()
		{
			replacementGrantRequest = new ReplacementGrantRequest();
			replacementGrantRequest.Send(ValidateGrantResponse, HandleGrantSuccess, HandleGrantFailure);
		}

		private bool ValidateGrantResponse(AjaxResponse response)
		{
			if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
			{
				return false;
			}
			bool @bool = response.responseData.GetBool("grantSuccessful", false);
			if (!@bool)
			{
				return false;
			}
			return true;
		}

		private void HandleGrantFailure(AjaxResponse response)
		{
			MarkGrantAsUnsuccessful();
			replacementGrantRequest = null;
			if (lobbyFtueBonusGranted != null)
			{
				lobbyFtueBonusGranted(false, 0L);
			}
		}

		private void HandleGrantSuccess(AjaxResponse response)
		{
			// Validation already required grantSuccessful to be true, so after validation this
			// reads true. The amount defaults to 0 when absent.
			wasGrantSuccessful = response.responseData.GetBool("grantSuccessful", false);
			grantAmount = response.responseData.GetLong("grantAmount", 0L);
			FtueFeature ftueFeature = CasinoApp.instance.features.GetCached<FtueFeature>();
			if (ftueFeature != null)
			{
				ftueFeature.MarkFtueKeySeen("appEntryGrantPopup");
			}
			if (lobbyFtueBonusGranted != null)
			{
				lobbyFtueBonusGranted(wasGrantSuccessful, grantAmount);
			}
			replacementGrantRequest = null;
		}

		private void MarkGrantAsUnsuccessful()
		{
			wasGrantSuccessful = false;
			grantAmount = 0L;
		}
	}
}
