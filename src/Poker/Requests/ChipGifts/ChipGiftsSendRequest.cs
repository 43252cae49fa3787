/*
 * Builds a ZMC_SEND request. The recipient zid array is serialized to a JSON string and sent under
 * "to_id_list".
 */
using Wellezo.Casino.JSON;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Requests.ChipGifts
{
	public class ChipGiftsSendRequest : EPRequest
	{
		private static string ZidsKey = "to_id_list";
		
		
		public ChipGiftsSendRequest(string[] zids) : base("ZMC_SEND")
		{
			string serializedGiftIds = Json.Serialize(zids);

			AddParameter(ZidsKey, serializedGiftIds);
		}
	}
}
