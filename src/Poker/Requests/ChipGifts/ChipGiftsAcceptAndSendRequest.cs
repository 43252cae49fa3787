/*
 * Builds a ZMC_ACCEPT_AND_SEND_ALL request. The gift-id-to-zid dictionary is serialized to one
 * JSON string and sent under "ids", the same key the accept-all request uses.
 */
using System.Collections.Generic;

using Wellezo.Casino.JSON;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Requests.ChipGifts
{
	public class ChipGiftsAcceptAndSendRequest : EPRequest
	{
		private static string GiftIdsKey = "ids";
		
		
		public ChipGiftsAcceptAndSendRequest(Dictionary<string, string> giftIdToZidMap) : base("ZMC_ACCEPT_AND_SEND_ALL")
		{
			string serializedGiftIds = Json.Serialize(giftIdToZidMap);		
			
			AddParameter(GiftIdsKey, serializedGiftIds);
		}
	}
}
