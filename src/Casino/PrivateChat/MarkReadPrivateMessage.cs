using System.Collections.Generic;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;

namespace Wellezo.Casino.PrivateChat
{
	/// <summary>
	/// Tells the server that the messages of a conversation up to a message id have been read, so
	/// that its unread count drops.
	/// </summary>
	public class MarkReadPrivateMessage : XtJsonRequestBase
	{
		public MarkReadPrivateMessage(long otherZLiveId, int messageId)
		{
			this.otherZLiveId = otherZLiveId;
			this.messageId = messageId;
		}

		public long otherZLiveId { get; private set; }

		public int messageId { get; private set; }

		public override string commandKey
		{
			get { return "markReadPrivateMessage"; }
		}

		protected override ExtensionType extensionType
		{
			get { return ExtensionType.Lobby; }
		}

		protected override void PopulateParameters(Dictionary<string, object> parameters)
		{
			parameters["o"] = new List<long> { otherZLiveId };
			parameters["m"] = messageId;
		}
	}
}
