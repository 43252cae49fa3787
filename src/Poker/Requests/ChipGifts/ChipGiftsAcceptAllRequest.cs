/*
 * Builds a ZMC_ACCEPT_ALL request whose "ids" parameter carries the given gift id array serialized
 * as one JSON string.
 */
using Wellezo.Casino.JSON;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Requests.ChipGifts
{
	public class ChipGiftsAcceptAllRequest : EPRequest
	{
		private static string GiftIdsKey = "ids";
		
		
		public ChipGiftsAcceptAllRequest(string[] giftIds) : base("ZMC_ACCEPT_ALL")
		{
			string serializedGiftIds = Json.Serialize(giftIds);		
			
			AddParameter(GiftIdsKey, serializedGiftIds);
		}
	}
}
