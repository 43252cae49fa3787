/*
 * Builds an ABUSE_UNBAN request that adds no parameters of its own.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Requests
{
	public class UnbanRequest : EPRequest
	{
		public UnbanRequest() : base("ABUSE_UNBAN")
		{

		}
	}
}
