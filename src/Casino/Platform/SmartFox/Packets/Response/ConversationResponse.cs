/*
 * Parses a conversation payload. ConversationResponse is the abstract base that takes the
 * SPath-filled data object and builds a Conversation from it. Conversation reads the other
 * participants' ids, the messages, the last message id and a flag for more messages. Each message
 * becomes a ConversationMessage.
 */
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	public abstract class ConversationResponse : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		[SPath(RoomPacketElementIndex.Data)]
		protected SmartFoxDataObject data;

		public Conversation conversation;

		protected ConversationResponse()
		{
		}

		/// <summary>
		/// Any exception from building the Conversation is caught and logged, and Parse returns
		/// false without assigning conversation.
		/// </summary>
		public override bool Parse(string[] ignore)
		{
			if (data == null)
			{
				return false;	
			}

			try
			{
				conversation = new Conversation(data);
			}
			catch (System.Exception e)
			{
				Singleton<Log>.instance.LogException(e, "Encountered exception in (Response) GetConversation.Parse");
				return false;
			}

			return true;
		}
	}

	public class Conversation
	{
		public Conversation(SmartFoxDataObject data)
		{
			ParseOtherZLiveIds(data.GetItem<SmartFoxDataList>("o"));
			ParseMessages(data.GetItem<SmartFoxDataList>("c"));
			lastMessageId = data.GetInt("l");
			hasMoreChatMessages = data.GetBool("m");
		}

		private void ParseOtherZLiveIds(SmartFoxDataList dataList)
		{
			otherZLiveIds = new System.Collections.Generic.List<long>(dataList.Count);
			for (int i = 0; i < dataList.Count; ++i)
			{
				// Each "o" element's value is unboxed directly to long, so the ids must arrive as
				// long-typed values.
				otherZLiveIds.Add((long)dataList.GetItem<SmartFoxDataListElement>(i).fieldValue);
			}
		}

		private void ParseMessages(SmartFoxDataList dataList)
		{
			messages = new System.Collections.Generic.List<ConversationMessage>(dataList.Count);
			for (int i = 0; i < dataList.Count; ++i)
			{
				messages.Add(new ConversationMessage(dataList.GetItem<SmartFoxDataObject>(i)));
			}
		}

		public System.Collections.Generic.List<long> otherZLiveIds { get; private set; }
		public System.Collections.Generic.List<ConversationMessage> messages { get; private set; }
		public int lastMessageId { get; private set; }
		public bool hasMoreChatMessages { get; private set; }
	}

	public class ConversationMessage
	{
		/// <summary>
		/// Keys: "i" is the message id, "z" the sender, "t" the timestamp and "c" the text.
		/// </summary>
		public ConversationMessage(SmartFoxDataObject data)
		{
			messageId = data.GetInt("i");
			senderZid = data.GetLong("z");
			timestamp = data.GetLong("t");
			text = data.GetString("c");
		}

		public int messageId;
		public long senderZid;
		public long timestamp;
		public string text;
	}
}
