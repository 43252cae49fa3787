/*
 * Builds a ZMC_LIST request that adds no parameters of its own.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Requests.ChipGifts
{
	public class ChipGiftsGetRequest : EPRequest 
	{
		public ChipGiftsGetRequest() : base("ZMC_LIST")
		{
		}
	}
}
