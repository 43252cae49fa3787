/*
 * EP requests for lucky bonus spins. The free claim sends no parameters, and the paid claim sends
 * the chosen goldAmount as its only parameter.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.LuckyBonus
{
	public class SpinFreeSlotRequest : EPRequest
	{
		public SpinFreeSlotRequest()
			: base("SLOTS_FREE_CLAIM")
		{
		}
	}

	public class SpinPaidSlotRequest : EPRequest
	{
		public SpinPaidSlotRequest(int goldAmount)
			: base("SLOTS_PAID_CLAIM")
		{
			AddParameter("goldAmount", goldAmount);
		}
	}
}
