using System.Collections.Generic;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.PrivateChat
{
	/// <summary>
	/// The number of unread messages per conversation, keyed by the other participant's zLiveId
	/// (group conversations by their ids joined with ':').
	/// </summary>
	[SmartFoxPacket]
	public class UnreadMessagesCount : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "unreadMessagesCount";

		[SPath(RoomPacketElementIndex.Data)]
		private SmartFoxDataObject data;

		public CheckableDictionary unreadCounts { get; private set; }

		public override string commandKey
		{
			get { return Command; }
		}

		public override bool Parse(string[] ignored)
		{
			if (data == null)
			{
				return false;
			}
			Dictionary<string, object> counts = new Dictionary<string, object>();
			foreach (KeyValuePair<string, SmartFoxDataObjectElement> entry in data)
			{
				counts[entry.Key] = entry.Value.fieldValue;
			}
			unreadCounts = new CheckableDictionary(counts);
			return true;
		}
	}
}
