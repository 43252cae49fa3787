using System;
using System.Collections.Generic;
using System.Globalization;
using Wellezo.Casino.JSON;

namespace Wellezo.Casino.Tracking.ZTrack.Tracker
{
    /// <summary>
    /// Follows one sign-in flow, from BeginAuthFlow (or the first event) to the game server list:
    /// the screens seen and buttons pressed are counted under "flow"/"login_page", the server list
    /// fetch under "flow"/"login", each with the flow's source as class. The AJAX and EP sign-in
    /// requests carry GetRequestTrackingDictionary, so that the server can tie its own steps to the
    /// same flow (flow id, source, step, milliseconds since the flow began).
    /// </summary>
    public class AuthFlowTracker : Singleton<AuthFlowTracker>
    {
        public enum AuthFlowSource
        {
            Cold,
            Lobby,
            Signout,
            ClassicXPromo,
        }

        public const string Counter = "flow";
        public const string ScreenKingdom = "login_page";
        public const string ServerKingdom = "login";
        public const string FetchSfxPhylum = "fetch_sfx";

        private string flowId;
        private AuthFlowSource source = AuthFlowSource.Cold;
        private DateTime flowStart;

        /// <summary>
        /// Starts a new flow; the events after it belong to it.
        /// </summary>
        public void BeginAuthFlow(AuthFlowSource flowSource)
        {
            source = flowSource;
            flowId = Guid.NewGuid().ToString("N");
            flowStart = DateTime.UtcNow;
            Singleton<Log>.instance.Channel(ZTrackPhpWrapper.Channel, "AuthFlowTracker: flow={0} source={1} begins", flowId, source);
        }

        public void OnAuthScreenView(string phylum, string family)
        {
            EnsureFlow();
            ZTrackPhpWrapper.instance.AppendCounter(Counter, ElapsedMilliseconds(), ScreenKingdom, phylum, SourceName(), family, "view");
        }

        public void OnAuthButtonClick(string phylum, string family)
        {
            EnsureFlow();
            ZTrackPhpWrapper.instance.AppendCounter(Counter, ElapsedMilliseconds(), ScreenKingdom, phylum, SourceName(), family, "click");
        }

        public void OnFetchSFXComplete()
        {
            EnsureFlow();
            ZTrackPhpWrapper.instance.AppendCounter(Counter, ElapsedMilliseconds(), ServerKingdom, FetchSfxPhylum, SourceName(), null, "success");
        }

        public void OnFetchSFXFail(string error)
        {
            EnsureFlow();
            ZTrackPhpWrapper.instance.AppendCounter(Counter, ElapsedMilliseconds(), ServerKingdom, FetchSfxPhylum, SourceName(), error, "fail");
        }

        /// <summary>
        /// The flow's data for a request of the given step (no step when null).
        /// </summary>
        public Dictionary<string, object> GetRequestTrackingDictionary(string step)
        {
            EnsureFlow();
            Dictionary<string, object> tracking = new Dictionary<string, object>();
            tracking["flowId"] = flowId;
            tracking["source"] = SourceName();
            tracking["elapsedMs"] = (long)(DateTime.UtcNow - flowStart).TotalMilliseconds;
            if (step != null)
            {
                tracking["step"] = step;
            }
            return tracking;
        }

        public string GetRequestTrackingDictionaryAsJsonString(string step)
        {
            return Json.Serialize(GetRequestTrackingDictionary(step));
        }

        /// <summary>
        /// Events before any BeginAuthFlow belong to a cold start.
        /// </summary>
        private void EnsureFlow()
        {
            if (flowId == null)
            {
                BeginAuthFlow(AuthFlowSource.Cold);
            }
        }

        private string SourceName()
        {
            return source.ToString().ToLowerInvariant();
        }

        private string ElapsedMilliseconds()
        {
            return ((long)(DateTime.UtcNow - flowStart).TotalMilliseconds).ToString(CultureInfo.InvariantCulture);
        }
    }
}
