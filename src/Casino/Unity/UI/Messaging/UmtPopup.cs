using System.Collections.Generic;
using Wellezo.Casino.JSON;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Casino.Unity.UI.Messaging
{
    /// <summary>
    /// A messaging popup pushed by the game server: {"commandName":"umtPopup","popup":{...}}, the
    /// popup holding the same values an AJAX messaging answer gives for one popup (id, prefabName,
    /// triggerId, values...).
    /// </summary>
    [SmartFoxPacket]
    public class UmtPopup : JsonXtResponseBase, ISmartFoxJsonResponsePacket
    {
        public const string Command = "umtPopup";
        public const string PopupKey = "popup";

        /// <summary>
        /// The popup as sent.
        /// </summary>
        public class Content
        {
            public readonly Dictionary<string, object> popupData;

            public Content(Dictionary<string, object> popupData)
            {
                this.popupData = popupData;
            }
        }

        public Content popup { get; private set; }

        public override string commandKey
        {
            get { return Command; }
        }

        /// <summary>
        /// A message without a popup object is rejected.
        /// </summary>
        public override bool Parse(SmartFoxDataObject data)
        {
            popup = null;
            if (data == null || !data.ContainsKey(PopupKey))
            {
                return false;
            }

            SmartFoxDataObject popupObject = data.GetItem(PopupKey) as SmartFoxDataObject;
            if (popupObject == null)
            {
                return false;
            }

            Dictionary<string, object> popupData = Json.Deserialize(popupObject.ToJsonString()) as Dictionary<string, object>;
            if (popupData == null)
            {
                return false;
            }

            popup = new Content(popupData);
            return true;
        }

        public override string ToString()
        {
            return string.Format("[UmtPopup] popup={0}", popup == null ? "null" : Json.Serialize(popup.popupData));
        }
    }
}
