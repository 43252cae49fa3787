using System.Text;

namespace Wellezo.Casino.Platform.SmartFox
{
	/// <summary>
	/// A packet sent to the SmartFox server. SmartFoxPacketProducer writes the message header from
	/// messageType, actionKey and roomId, and the packet writes its own body.
	/// </summary>
	public interface ISmartFoxRequestPacket
	{
		/// <summary>
		/// The message type, "sys" for system requests and "xt" for extension requests.
		/// </summary>
		string messageType { get; }

		/// <summary>
		/// The body action, e.g. "login", "verChk" or "xtReq".
		/// </summary>
		string actionKey { get; }

		/// <summary>
		/// The room the request is addressed to. A negative id stands for the session's current
		/// room, which the session fills in when it sends the packet.
		/// </summary>
		int roomId { get; set; }

		/// <summary>
		/// Writes the body content that goes between the body tags.
		/// </summary>
		void AppendAsXml(StringBuilder builder);
	}
}
