/*
 * Server request "SEND_SOCIAL_PN" that carries one push notification as a JSON string under the
 * "pndata" parameter.
 */
using System.Collections.Generic;
using Wellezo.Casino.Network;
using Wellezo.Casino.JSON;

namespace Wellezo.Casino.Unity.Notifications
{
    public class PushNotificationRequest:EPRequest
    {
        public PushNotificationRequest(CasinoPushNotification pushNotification):base("SEND_SOCIAL_PN")
        {
            // With a null notification, no "pndata" parameter is added.
            if(pushNotification != null)
            {
                Dictionary<string,object> requestMap =  new Dictionary<string,object>();
                // The "type" key carries the notification's id, not its type field; a default
                // notification serializes as {"type":-1,"info":{}}.
                requestMap.Add("type", pushNotification.id);
                requestMap.Add("info", pushNotification.userInfo);
                string requestData =  Json.Serialize(requestMap);
                AddParameter("pndata", requestData);
            }
        }
    }
}
