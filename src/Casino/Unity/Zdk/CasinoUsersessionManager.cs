using UnityEngine;
using System.Collections.Generic;

using Wellezo.Zdk;

namespace Wellezo.Casino.Unity.Zdk
{
    public class CasinoUsersessionManager : BehaviorSingleton< CasinoUsersessionManager > 
    {
        /// <summary>
        /// Registers a session for the signed-in user, then switches the API client to it. The
        /// session uses the current WellezoConstants.AppId, so the constants must be set before
        /// sign-in completes.
        /// </summary>
        public void BeginUserSession(Wellezo.Casino.Auth.SNID snid, long zid, string accessToken, string expires, string userId)
    	{
    		ZDKSNID zdkSnid = CasinoSnidToZDKSnid( snid );

            WellezoUsersession userSession = new WellezoUsersession(zdkSnid, WellezoConstants.AppId);
                    userSession.Zid = zid;
                    userSession.UserId = userId;
                    userSession.SessionToken = accessToken;
                    userSession.Expires = expires;
            
            WellezoUsersessionManager.Singleton.AddSession( userSession );
            DapiClientV2.Singleton.SetToUserContext(userSession);
    	}

        void StubCasinoAuthCallback(Dictionary<string, object> data, string errorMessage)
        {
            //Do Nothing
        }

        /// <summary>
        /// Both guest kinds map to the Wellezo network. Any other value logs an error and returns
        /// Undefined, and BeginUserSession still builds a session with it.
        /// </summary>
        private static ZDKSNID CasinoSnidToZDKSnid( Wellezo.Casino.Auth.SNID snid )
        {
            switch ( snid )
            {
                case Wellezo.Casino.Auth.SNID.Facebook:
                {
                   return ZDKSNID.Facebook;
                }

                case Wellezo.Casino.Auth.SNID.Guest:
                {
                   return ZDKSNID.Wellezo;
                }

                case Wellezo.Casino.Auth.SNID.SecureGuest:
                {
                    return ZDKSNID.Wellezo;
                }

                default:
                {
                    Log.instance.Error("CasinoUserSessionManager.CainoSnidToZDKSnid, snid='{0}' was neither Facebook, SecureGuest or Guest", snid);
                    return ZDKSNID.Undefined;
                }
            }
        }
    }
}
