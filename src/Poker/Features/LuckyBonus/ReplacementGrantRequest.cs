/*
 * Ajax request for the server call that claims the replacement lucky bonus grant, with no added
 * parameters.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.LuckyBonus
{
	public class ReplacementGrantRequest : AjaxRequest
	{
		public ReplacementGrantRequest()
			: base("Slots_ClaimReplacementLuckyBonusGrant")
		{
		}
	}
}
