/*
 * Builds an AjaxRequest for InternalMapping_GetAnonymousId that sends the device's advertisement
 * id as requesterId, or the unique device id when the advertisement id is null or empty.
 */
using UnityEngine;
using System;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Platform;

namespace Wellezo.Casino.Auth
{             
	public class AnonymousIdRequest : AjaxRequest
	{
        public static string AnonymousIdResponseKey = "anonymousId";

        public AnonymousIdRequest() : base("InternalMapping_GetAnonymousId")
		{
			string id = Utility.DeviceInformation.DeviceInfo.currentDevice.advertisementId;

            // An empty advertisement id is treated the same as a null one.
            if(String.IsNullOrEmpty(id))
            {
                id = Utility.DeviceInformation.DeviceInfo.currentDevice.uniqueDeviceId;
            }
			
			this.AddParameter("requesterId", id);
		}
	}
}
