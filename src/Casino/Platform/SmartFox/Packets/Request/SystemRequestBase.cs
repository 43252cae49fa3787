using System.Text;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// A system request, &lt;msg t='sys'&gt;&lt;body action='...' r='0'&gt;...&lt;/body&gt;&lt;/msg&gt;,
	/// handled by the server itself rather than by an extension. Each request names its action and
	/// writes its own body.
	/// </summary>
	public abstract class SystemRequestBase : ISmartFoxRequestPacket
	{
		public const string MessageType = "sys";

		/// <summary>
		/// System requests go to room 0 unless set otherwise.
		/// </summary>
		public const int SystemRoomId = 0;

		protected SystemRequestBase()
		{
			roomId = SystemRoomId;
		}

		public string messageType
		{
			get { return MessageType; }
		}

		public abstract string actionKey { get; }

		public int roomId { get; set; }

		public abstract void AppendAsXml(StringBuilder builder);
	}
}
