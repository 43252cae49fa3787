/*
 * Holds one private chat message and converts it to and from a dictionary with the single-letter
 * keys c, m, t and z.
 */
using System.Collections.Generic;

namespace Wellezo.Casino.PrivateChat
{
    public struct PrivateChatMessage
    {
        /// <summary>
        /// The call to this() assigns defaults to every field, which the struct's auto-properties
        /// need before they can be set here.
        /// </summary>
        public PrivateChatMessage(long zLiveId, int messageId, long timestamp, string text) : this()
        {
            this.zLiveId = zLiveId;
            this.text = text;
            this.messageId = messageId;
            this.timestamp = timestamp;
        }

        public string text { get; private set; }
        public int messageId { get; private set; }
        public long timestamp { get; private set; }
        public long zLiveId { get; private set; }

        public IDictionary<string, object> ToDictionary()
        {
            IDictionary<string, object> dict = new Dictionary<string, object>(4);
            dict["c"] = text;
            dict["m"] = messageId;
            dict["t"] = timestamp;
            dict["z"] = zLiveId;
            return dict;
        }

        public static PrivateChatMessage FromDictionary(IDictionary<string, object> d)
        {
            // z and t must hold boxed longs, since a direct cast fails on other numeric types. m
            // goes through Convert, so a long 7 becomes 7. Any missing key throws.
            return new PrivateChatMessage((long) d["z"], System.Convert.ToInt32(d["m"]), (long) d["t"], (string) d["c"]);
        }
    }
}
