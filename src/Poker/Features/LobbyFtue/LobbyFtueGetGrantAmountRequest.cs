/*
 * Ajax request for the lobby FTUE grant; it carries no parameters.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.LobbyFtue
{
	public class LobbyFtueGetGrantAmountRequest : AjaxRequest
	{
		public LobbyFtueGetGrantAmountRequest() : base("LobbyFtue_LobbyFtueGrant")
		{
		}
	}
}
