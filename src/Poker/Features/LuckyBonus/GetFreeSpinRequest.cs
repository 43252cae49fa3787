/*
 * EP request for the free-spin check, named "SLOTS_FREE_ELIGIBLE" and sent with no parameters.
 */
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.LuckyBonus
{
	public class GetFreeSpinRequest : EPRequest
	{
		public GetFreeSpinRequest() : base("SLOTS_FREE_ELIGIBLE")
		{
		}
	}
}
