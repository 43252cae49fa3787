/*
 * Builds a ZMC_ACCEPT request that sends one gift id, unserialized, under the "id" parameter.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Requests.ChipGifts
{
	public class ChipGiftsAcceptRequest : EPRequest
	{
		private static string GiftIdKey = "id";
		
		
		public ChipGiftsAcceptRequest(string giftId) : base("ZMC_ACCEPT")
		{
			AddParameter(GiftIdKey, giftId);
		}
	}
}
