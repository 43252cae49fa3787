/*
 * Builds a ZMC_IGNORE request that sends one gift id as-is under the "id" parameter.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Requests.ChipGifts
{
	public class ChipGiftsIgnoreRequest : EPRequest
	{
		private static string GiftIdKey = "id";
		
		
		public ChipGiftsIgnoreRequest(string giftId) : base("ZMC_IGNORE")
		{
			AddParameter(GiftIdKey, giftId);
		}
	}
}
