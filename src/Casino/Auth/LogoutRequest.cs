using System.Collections.Generic;
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Auth
{
    /// <summary>
    /// Tells the server that the current user signs out. It is built while the user still holds
    /// its credentials, which the EP base parameters carry; the answer changes nothing on the
    /// client, so the default handlers only log it.
    /// </summary>
    public class LogoutRequest : EPRequest
    {
        public const string Command = "LOGOUT";

        public LogoutRequest() : base(Command)
        {
            var postData = new Dictionary<string, object>();
            postData["trackEP_" + Command] = Singleton<Wellezo.Casino.Tracking.ZTrack.Tracker.AuthFlowTracker>.instance.GetRequestTrackingDictionaryAsJsonString(null);
            AddParameter(PostDataKey, postData);
        }
    }
}
