/*
 * Builds a LIST_CHIP_GIFT_SEND request that adds no parameters of its own.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Requests.ChipGifts
{
	public class GetUsersSentChipGiftsRequest : EPRequest 
	{
		public GetUsersSentChipGiftsRequest() : base("LIST_CHIP_GIFT_SEND")
		{
		}
	}
}
