/*
 * Builds the preferences save call, sending one parameter per settings entry, named by its key and
 * carrying its bool value.
 */
using System.Collections.Generic;
using Wellezo.Casino.Network;
using Wellezo.Casino.Config;

namespace Wellezo.Poker.Features.PlayerPreferences
{
	public class SetPlayerPreferencesRequest : AjaxRequest
	{
		public SetPlayerPreferencesRequest( Dictionary< string, bool > settings ) : base( "PlayerPreferencesStorage_Set" )
		{
			Dictionary<string, bool>.KeyCollection keys = settings.Keys;
			foreach( string key in keys )
			{
				AddParameter( key, settings[key] );
			}
		}
	}
}
