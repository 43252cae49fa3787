using System.Text;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// Sends a public chat message to the current room, as the system message pubMsg whose body
	/// is &lt;txt&gt;&lt;![CDATA[text]]&gt;&lt;/txt&gt;. The server passes it to everyone in the room
	/// as pubMsg.
	/// </summary>
	public class PubMessage : SystemRequestBase
	{
		public const string Action = "pubMsg";

		public PubMessage()
		{
			roomId = XtRequestBase.CurrentRoom;
		}

		/// <summary>
		/// The text, already escaped by the chat.
		/// </summary>
		public string message;

		public override string actionKey
		{
			get { return Action; }
		}

		public override void AppendAsXml(StringBuilder builder)
		{
			builder.AppendFormat("<txt><![CDATA[{0}]]></txt>", message);
		}
	}
}
