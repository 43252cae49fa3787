using System.Text;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// An extension request: &lt;msg t='xt'&gt;&lt;body action='xtReq' r='room'&gt; holding
	/// &lt;![CDATA[&lt;dataObj&gt;...&lt;/dataObj&gt;]]&gt;.
	/// The data object holds the extension name under NameKey, the command under CommandKey and
	/// the command's parameters as an object under ParamKey; each request fills it in
	/// PopulateDataObject.
	/// </summary>
	public abstract class XtRequestBase : ISmartFoxRequestPacket
	{
		public const string MessageType = "xt";

		public const string Action = "xtReq";

		/// <summary>
		/// Key of the extension name: "texasLogin" (the zone, used in the lobby), "gameRoom" (the
		/// table's room) or "casinoGame".
		/// </summary>
		public const string NameKey = "name";

		public const string CommandKey = "cmd";

		public const string ParamKey = "param";

		/// <summary>
		/// Key under which some requests repeat the command inside their parameters.
		/// </summary>
		public const string CommandParamKey = "_cmd";

		public const string XtNameLobby = "texasLogin";

		public const string XtNameGameRoom = "gameRoom";

		/// <summary>
		/// The room id the requests start with: the session fills in its current room when it
		/// sends them.
		/// </summary>
		public const int CurrentRoom = -1;

		protected XtRequestBase()
		{
			roomId = CurrentRoom;
		}

		public string messageType
		{
			get { return MessageType; }
		}

		public virtual string actionKey
		{
			get { return Action; }
		}

		/// <summary>
		/// The command name, e.g. "standUp".
		/// </summary>
		public abstract string commandKey { get; }

		public int roomId { get; set; }

		protected abstract void PopulateDataObject(SmartFoxDataObject dataObject);

		/// <summary>
		/// The data object is built again on every call, so later changes to the request's fields
		/// are written.
		/// </summary>
		public void AppendAsXml(StringBuilder builder)
		{
			SmartFoxDataObject dataObject = new SmartFoxDataObject();
			PopulateDataObject(dataObject);
			builder.Append("<![CDATA[<dataObj>");
			dataObject.AppendValuesAsXml(builder);
			builder.Append("</dataObj>]]>");
		}

		public override string ToString()
		{
			return string.Format("[{0}] cmd={1} r={2}", GetType().Name, commandKey, roomId);
		}
	}
}
