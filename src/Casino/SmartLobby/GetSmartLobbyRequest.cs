/*
 * Builds the two smart lobby requests. Each one names its server command in the base constructor
 * and attaches the current device's platform, carrier, resolution, app version, time zone code,
 * device id and locale as parameters.
 */
using UnityEngine;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Casino.SmartLobby
{
	public class GetSmartLobbyRequest : AjaxRequest
	{
		public GetSmartLobbyRequest()
			: base("SmartLobby_Get")
		{
			// The platform id is sent as its integer enum value.
			AddParameter("platformId", (int)DeviceInfo.currentDevice.platformId);
			AddParameter("carrierId", DeviceInfo.currentDevice.carrierId);
			AddParameter("resolution", DeviceInfo.currentDevice.resolutionSize);
			AddParameter("v", DeviceInfo.currentDevice.appVersion);
			AddParameter("UTC", CasinoUtility.GetTimeZoneCode());
			AddParameter("ipid", DeviceInfo.currentDevice.uniqueDeviceId);
			AddParameter("locale", DeviceInfo.currentDevice.deviceLocale);
		}
	}

	/// <summary>
	/// Sends exactly the same parameters as GetSmartLobbyRequest and differs only in the command
	/// name, so a parameter change usually belongs in both classes.
	/// </summary>
	public class GetSmartLobbyRequestV2 : AjaxRequest
	{
		public GetSmartLobbyRequestV2()
			: base("SmartLobby_V2_Get")
		{
			AddParameter("platformId", (int)DeviceInfo.currentDevice.platformId);
			AddParameter("carrierId", DeviceInfo.currentDevice.carrierId);
			AddParameter("resolution", DeviceInfo.currentDevice.resolutionSize);
			AddParameter("v", DeviceInfo.currentDevice.appVersion);
			AddParameter("UTC", CasinoUtility.GetTimeZoneCode());
			AddParameter("ipid", DeviceInfo.currentDevice.uniqueDeviceId);
			AddParameter("locale", DeviceInfo.currentDevice.deviceLocale);
		}
	}
}
