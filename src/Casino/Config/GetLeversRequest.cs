/*
 * Builds the "Config_Levers" request used by GetLevers, attaching the tracking dictionary that
 * AuthFlowTracker returns for "levers" as the "trackRequest" parameter.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack.Tracker;

namespace Wellezo.Casino.Config
{
    public class GetLeversRequest : AjaxRequest
    {
        public GetLeversRequest() : base("Config_Levers")
        {
            var requestTrackingDictionary = AuthFlowTracker.instance.GetRequestTrackingDictionary("levers");
            AddParameter("trackRequest", requestTrackingDictionary);
        }
    }
}
