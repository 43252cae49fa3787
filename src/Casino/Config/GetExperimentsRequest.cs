/*
 * Builds the server call for Experiments_GetExperimentsForUser. It attaches a tracking dictionary
 * tagged "experiments" from AuthFlowTracker as the trackRequest parameter.
 */
using System.Collections.Generic;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack.Tracker;

namespace Wellezo.Casino.Config
{
    public class GetExperimentsRequest : AjaxRequest
    {
        public GetExperimentsRequest() : base("Experiments_GetExperimentsForUser")
        {
			Dictionary<string, object> trackRequest = AuthFlowTracker.instance.GetRequestTrackingDictionary("experiments");
			AddParameter("trackRequest", trackRequest);
        }
    }
}
