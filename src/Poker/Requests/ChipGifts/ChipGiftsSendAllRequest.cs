/*
 * Builds a ZMC_SEND_ALL request that adds no parameters of its own.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Requests.ChipGifts
{
	public class ChipGiftsSendAllRequest : EPRequest
	{
		public ChipGiftsSendAllRequest() : base("ZMC_SEND_ALL")
		{
		}
	}
}
