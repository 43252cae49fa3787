/*
 * Builds the leagues-center FTUE Ajax request, sending the flag as its "action" parameter.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.LeaguesV2
{
	public class SetLeaguesCenterFTUE : AjaxRequest
	{
		public SetLeaguesCenterFTUE(bool showFTUE) : base("Leagues_V2_SetLeaguesCenterFTUE")
		{
			AddParameter("action", showFTUE);
		}
	}
}
