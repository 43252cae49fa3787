using System.Collections.Generic;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;

namespace Wellezo.Casino.PrivateChat
{
	/// <summary>
	/// Sends a private chat message to a friend. The server answers with "privateMessageSent"
	/// carrying the same client message id.
	/// </summary>
	public class SendPrivateMessage : XtJsonRequestBase
	{
		public SendPrivateMessage(long otherZLiveId, string text, int clientMessageId)
		{
			this.otherZLiveId = otherZLiveId;
			this.text = text;
			this.clientMessageId = clientMessageId;
		}

		public long otherZLiveId { get; private set; }

		public string text { get; private set; }

		/// <summary>
		/// The client's own number for the message, to match the reply.
		/// </summary>
		public int clientMessageId { get; private set; }

		public override string commandKey
		{
			get { return "sendPrivateMessage"; }
		}

		protected override ExtensionType extensionType
		{
			get { return ExtensionType.Lobby; }
		}

		/// <summary>
		/// o lists the other participants, as in the other conversation requests; c is the text
		/// and i the client message id.
		/// </summary>
		protected override void PopulateParameters(Dictionary<string, object> parameters)
		{
			parameters["o"] = new List<long> { otherZLiveId };
			parameters["c"] = text;
			parameters["i"] = clientMessageId;
		}
	}
}
