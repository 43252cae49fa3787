/*
 * Fetch call for the stored player preferences, sent with no parameters.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.PlayerPreferences
{
	public class GetPlayerPreferencesRequest : AjaxRequest
	{
		public GetPlayerPreferencesRequest() : base( "PlayerPreferencesStorage_Get" )
		{
		}
	}
}
