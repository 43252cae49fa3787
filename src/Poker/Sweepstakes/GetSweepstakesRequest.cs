/*
 * Ajax request that calls the remote sweepstakes info method with no extra parameters.
 */
using Wellezo.Casino.Environment;
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Sweepstakes
{
    public class GetSweepstakesRequest : AjaxRequest
	{
		public GetSweepstakesRequest() : base(RemoteMethods.Sweepstakes_GetInfo.ToString())
		{
			
		}
	}
}
