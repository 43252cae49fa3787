/*
 * Ajax request for the lucky bonus payout table, with a flag selecting the mega variant.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.LuckyBonus
{
	public class GetPayTableRequest : AjaxRequest
	{
		private const string MegaLuckyBonusKey = "isMegaLuckyBonus";

		/// <summary>
		/// Chains to the flagged constructor, so isMegaLuckyBonus is sent as false.
		/// </summary>
		public GetPayTableRequest() : this(false)
		{
		}

		public GetPayTableRequest(bool isMegaLuckyBonus) : base("Slots_LuckyBonusPayoutTable")
		{
			AddParameter(MegaLuckyBonusKey, isMegaLuckyBonus);
		}
	}
}
