using System.Collections.Generic;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;

namespace Wellezo.Casino.PrivateChat
{
	/// <summary>
	/// Asks for the messages of a conversation up to and including a message id, for the history
	/// older than the cached messages. The answer is "getOldConversation".
	/// </summary>
	public class GetOldConversation : XtJsonRequestBase
	{
		public GetOldConversation(long otherZLiveId, int lastMessageId)
		{
			this.otherZLiveId = otherZLiveId;
			this.lastMessageId = lastMessageId;
		}

		public long otherZLiveId { get; private set; }

		public int lastMessageId { get; private set; }

		public override string commandKey
		{
			get { return "getOldConversation"; }
		}

		protected override ExtensionType extensionType
		{
			get { return ExtensionType.Lobby; }
		}

		protected override void PopulateParameters(Dictionary<string, object> parameters)
		{
			parameters["o"] = new List<long> { otherZLiveId };
			parameters["l"] = lastMessageId;
		}
	}
}
