/*
 * Builds the leagues opt-in/opt-out Ajax request, sending the flag as "action".
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.LeaguesV2
{
	public class SetOptInOutRequest : AjaxRequest
	{
		public SetOptInOutRequest(bool optInOut) : base("Leagues_V2_OptInOut")
		{
			AddParameter("action", optInOut);
		}
	}
}
