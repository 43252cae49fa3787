/*
 * Pairs a conversation's message list with a flag telling whether older messages exist, and
 * converts both to and from a JSON-ready dictionary under the keys "m" and "h".
 */
using System.Collections.Generic;
using System.Linq;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.PrivateChat
{
	internal sealed class MessageCollection : IJsonSerializable
	{
		/// <summary>
		/// One shared instance used for missing and cleared conversations.
		/// </summary>
		public static readonly MessageCollection Empty = new MessageCollection(new List<PrivateChatMessage>(), false);

		public MessageCollection(IList<PrivateChatMessage> messages, bool hasEarlierMessages)
		{
			this.hasEarlierMessages = hasEarlierMessages;
			this.messages = messages;
		}

		public static MessageCollection FromDictionary(IDictionary<string, object> d)
		{
			// A missing key or a wrong value type throws, and each list entry must be a dictionary
			// that PrivateChatMessage.FromDictionary can read.
			var messages = (IList<object>)d["m"];
			return new MessageCollection(
				messages
				.Select(o => PrivateChatMessage.FromDictionary((IDictionary<string, object>)o))
				.ToList(),
				(bool)d["h"]);
		}

		public IList<PrivateChatMessage> messages { get; private set; }
		public bool hasEarlierMessages { get; private set; }

		public IDictionary<string, object> ToDictionary()
		{
			IDictionary<string, object> d = new Dictionary<string, object>(1);
			d["m"] = messages.Select(m => m.ToDictionary()).ToList();
			d["h"] = hasEarlierMessages;
			return d;
		}
	}
}
