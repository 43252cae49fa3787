/*
 * Plain data holder for one push notification. Fields start as empty strings, with an id of -1 and
 * a badge number of 1. ToString builds one line for logging and serializes userInfo as JSON.
 */
using System.Collections;
using System.Collections.Generic;
using Wellezo.Casino.JSON;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.Notifications
{
    public class CasinoPushNotification
    {
        public const int DefaultPushNotificationId = -1;
        public bool hasAction = false;
        public int id = DefaultPushNotificationId;
        public string type = string.Empty;
        public string alertTitle = string.Empty;
        public string alertBody = string.Empty;
        public string soundName = string.Empty;
        public string sendKey = string.Empty;
        public string deepLinkPayload = string.Empty;
        public int applicationIconBadgeNumber = 1;
        /// <summary>
        /// PushNotificationRequest sends this dictionary to the server as "info".
        /// </summary>
        public IDictionary userInfo = new Dictionary<string, object>();

        public override string ToString()
        {
            return string.Format("[id:{0},type:{1},alertTitle:{2},alertBody:{3},applicationIconBadgeNumber:{4},sendkey={5},userInfo:{6},hasAction:{7},deepLinkPayload:{8}]", id, type, alertTitle, alertBody, applicationIconBadgeNumber, sendKey, Json.Serialize(userInfo), this.hasAction, deepLinkPayload);
        }
    }
}
