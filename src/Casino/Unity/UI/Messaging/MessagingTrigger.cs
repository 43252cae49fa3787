using System.Collections.Generic;

namespace Wellezo.Casino.Unity.UI.Messaging
{
    /// <summary>
    /// What asks the server for messaging popups: the app being entered, sign-in finishing, a
    /// move from one screen to another, a named real-time event, or a popup pushed over SmartFox.
    /// "any" for a scene matches every screen.
    /// </summary>
    public class MessagingTrigger
    {
        public const string AnyScene = "any";
        public const string NoEvent = "none";

        public const string TriggerTypeKey = "triggerType";
        public const string ScreenLoadKey = "screenLoad";
        public const string OriginSceneKey = "originScene";
        public const string DestinationSceneKey = "destinationScene";
        public const string RealTimeEventNameKey = "realTimeEventName";

        public enum TriggerType
        {
            AppEntry,
            AuthenticationComplete,
            SceneTransition,
            RealTimeEvent,
            SmartfoxMessage
        }

        public TriggerType triggerType;

        /// <summary>
        /// True when the trigger was raised by a screen finishing its load.
        /// </summary>
        public bool isScreenLoad;

        public string originScene;

        public string destinationScene;

        public string realTimeEventName;

        public MessagingTrigger(TriggerType triggerType, bool isScreenLoad, string originScene, string destinationScene, string realTimeEventName)
        {
            this.triggerType = triggerType;
            this.isScreenLoad = isScreenLoad;
            this.originScene = originScene;
            this.destinationScene = destinationScene;
            this.realTimeEventName = realTimeEventName;
        }

        /// <summary>
        /// The trigger as the server reads it.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data[TriggerTypeKey] = triggerType.ToString();
            data[ScreenLoadKey] = isScreenLoad;
            data[OriginSceneKey] = originScene ?? AnyScene;
            data[DestinationSceneKey] = destinationScene ?? AnyScene;
            data[RealTimeEventNameKey] = realTimeEventName ?? NoEvent;
            return data;
        }

        public override string ToString()
        {
            return string.Format("[MessagingTrigger type={0} screenLoad={1} origin={2} destination={3} event={4}]",
                triggerType, isScreenLoad, originScene, destinationScene, realTimeEventName);
        }
    }
}
