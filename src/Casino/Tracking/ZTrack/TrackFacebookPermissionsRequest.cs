/*
 * Builds a "Permissions_Track" AjaxRequest whose three constructor strings become the counter,
 * kingdom and phylum parameters; nothing else is added, and sending is left to the caller.
 */
using Wellezo.Casino.Unity;
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Tracking.ZTrack
{
	public class TrackFacebookPermissionsRequest : AjaxRequest
	{
		public const string CounterParameterKey = "counter";
		public const string KingdomParameterKey = "kingdom";
		public const string PhylumParameterKey = "phylum";

		public TrackFacebookPermissionsRequest(string counter, string kingdom, string phylum) : base("Permissions_Track")
		{
			AddParameter(CounterParameterKey, counter);
			AddParameter(KingdomParameterKey, kingdom);
			AddParameter(PhylumParameterKey, phylum);
		}
	}
}
