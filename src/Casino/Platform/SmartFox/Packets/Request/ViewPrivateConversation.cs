/*
 * Lobby-extension JSON request about a private conversation. The constructor stores one other zid,
 * the last viewed message id and a viewing flag, and PopulateParameters writes them under the
 * short keys "o", "l" and "v".
 */
using System.Collections.Generic;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	public class ViewPrivateConversation : XtJsonRequestBase
	{
		public override string commandKey
		{
			get { return "viewPrivateConversation"; }
		}

		protected override ExtensionType extensionType
		{
			get { return ExtensionType.Lobby; }
		}

		private readonly HashSet<long> otherZids;
		private readonly int lastViewedMessageId;
		private readonly bool viewing;

		public ViewPrivateConversation()
		{
		}

		public ViewPrivateConversation(long otherZid, int lastViewedMessageId, bool viewing)
		{
			otherZids = new HashSet<long>();
			otherZids.Add(otherZid);
			this.lastViewedMessageId = lastViewedMessageId;
			this.viewing = viewing;
		}

		protected override void PopulateParameters(Dictionary<string, object> parameters)
		{
			// The set is copied into a List<long>, so "o" goes out as a list even though the
			// constructor stores only one id.
			parameters["o"] = new List<long>(otherZids);
			parameters["l"] = lastViewedMessageId;
			parameters["v"] = viewing;
		}
	}
}
