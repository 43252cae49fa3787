using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Casino.PrivateChat
{
	/// <summary>
	/// The answer to sendPrivateMessage: whether the message was stored, and its id in the
	/// conversation. Keys: i the client message id, m the message id, s the success flag.
	/// </summary>
	[SmartFoxPacket]
	public class PrivateMessageSent : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "privateMessageSent";

		[SPath(RoomPacketElementIndex.Data)]
		private SmartFoxDataObject data;

		public int clientMessageId { get; private set; }

		/// <summary>
		/// -1 when the message was not stored.
		/// </summary>
		public int messageId { get; private set; }

		public bool success { get; private set; }

		public override string commandKey
		{
			get { return Command; }
		}

		public override bool Parse(string[] ignored)
		{
			if (data == null || !data.ContainsKey("i"))
			{
				return false;
			}
			try
			{
				clientMessageId = data.GetInt("i");
				success = data.ContainsKey("s") && data.GetBool("s");
				messageId = success && data.ContainsKey("m") ? data.GetInt("m") : -1;
			}
			catch (System.Exception e)
			{
				Singleton<Log>.instance.LogException(e, "Encountered exception in (Response) PrivateMessageSent.Parse");
				return false;
			}
			return true;
		}
	}
}
