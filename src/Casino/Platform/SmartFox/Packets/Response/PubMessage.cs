using Wellezo.Casino.Platform;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// A public chat message in the room, sent by the server as the system message pubMsg whose
	/// body is &lt;user id='sender'/&gt;&lt;txt&gt;&lt;![CDATA[text]]&gt;&lt;/txt&gt;.
	/// </summary>
	[SmartFoxPacket]
	public class PubMessage : XmlResponseBase, ISmartFoxXmlResponsePacket
	{
		public const string Command = "pubMsg";

		[XPath("/msg/body/@r")]
		public int roomId;

		/// <summary>
		/// The sender's user id in the room.
		/// </summary>
		[XPath("/msg/body/user/@id")]
		public string userId;

		[XPath("/msg/body/txt/text()")]
		public string message;

		public override string actionKey
		{
			get { return Command; }
		}

		public override string commandKey
		{
			get { return Command; }
		}

		/// <summary>
		/// A message without a sender is rejected.
		/// </summary>
		public override bool Parse()
		{
			return !string.IsNullOrEmpty(userId);
		}
	}
}
