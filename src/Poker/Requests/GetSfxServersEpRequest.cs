/*
 * Builds an SFX request whose post data is a one-entry dictionary. That entry holds the auth-flow
 * tracker's JSON tracking string for the "fetch_sfx" step.
 */
using System.Collections.Generic;

using Wellezo.Casino.Network;

namespace Wellezo.Poker.Requests {
	public class GetSfxServersEpRequest : EPRequest
	{
		public GetSfxServersEpRequest() : base("SFX")
		{
			var postData = new Dictionary<string, object>();

			postData["trackEP_SFX"] = Wellezo.Casino.Singleton<Wellezo.Casino.Tracking.ZTrack.Tracker.AuthFlowTracker>.instance.GetRequestTrackingDictionaryAsJsonString("fetch_sfx");

            AddParameter(PostDataKey, postData);
		}
	}
}
