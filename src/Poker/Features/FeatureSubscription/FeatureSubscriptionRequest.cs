/*
 * Builds the FeatureSubscription server call from the device's unique id, the lists of features to
 * enable and disable, and whether the change applies globally. Callers may pass null for either
 * list.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Poker.Features.FeatureSubscription
{
	public class FeatureSubscriptionRequest : AjaxRequest
	{
		public FeatureSubscriptionRequest(string[] enabledFeatures, string[] disabledFeatures, bool applyGlobally) : base("FeatureSubscription")
		{
			this.AddParameter("ipid", DeviceInfo.currentDevice.uniqueDeviceId);
			this.AddParameter("enabledFeatures", enabledFeatures);
			this.AddParameter("disabledFeatures", disabledFeatures);
			this.AddParameter("applyGlobally", applyGlobally);
		}
	}
}
