/*
 * Builds the "Config_PreAuth" request, sending the current device's unique ID as the "requesterId"
 * parameter.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Casino.Config
{
	public class PreAuthAppConfigRequest : AjaxRequest
	{
		public PreAuthAppConfigRequest() : base ("Config_PreAuth")
		{
			string popupDeviceUniqueIdentifier = DeviceInfo.currentDevice.uniqueDeviceId;
			AddParameter("requesterId", popupDeviceUniqueIdentifier);
		}
	}
}
