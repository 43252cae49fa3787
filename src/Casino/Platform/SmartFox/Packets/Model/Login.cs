using System.Collections.Generic;
using System.Security;
using System.Text;
using Wellezo.Casino.Platform.SmartFox.Handler;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Model
{
	/// <summary>
	/// The zone login: &lt;login z='zone'&gt; holding &lt;nick&gt;zid&lt;/nick&gt;,
	/// &lt;pword&gt;hash&lt;/pword&gt; and &lt;dataObj&gt;...&lt;/dataObj&gt;.
	/// The data object carries the client's details and the variables the web server hands over
	/// for the game server (phpToSfxVars). The poker zone answers with logOK or logKO.
	/// </summary>
	public class Login : SystemRequestBase
	{
		public const string Action = "login";

		public string zone;

		/// <summary>
		/// The game-server user id, sent as the nick.
		/// </summary>
		public string zid;

		/// <summary>
		/// The game-server session hash, sent as the password.
		/// </summary>
		public string password;

		public int socialNetworkId;

		public int clientId;

		public string clientType;

		public string ipid;

		public int protocolVersion;

		public string versionName;

		/// <summary>
		/// "1" to hide gifts from the player.
		/// </summary>
		public string hideGifts;

		public Dictionary<string, object> phpToSfxVars;

		public override string actionKey
		{
			get { return Action; }
		}

		public override void AppendAsXml(StringBuilder builder)
		{
			builder.AppendFormat("<login z='{0}'>", SecurityElement.Escape(zone ?? string.Empty));
			builder.AppendFormat("<nick><![CDATA[{0}]]></nick>", zid);
			builder.AppendFormat("<pword><![CDATA[{0}]]></pword>", password);

			SmartFoxDataObject dataObject = new SmartFoxDataObject();
			PopulateDataObject(dataObject);
			builder.Append("<dataObj>");
			dataObject.AppendValuesAsXml(builder);
			builder.Append("</dataObj>");
			builder.Append("</login>");
		}

		protected virtual void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			dataObject.AddNumber("snid", socialNetworkId);
			dataObject.AddNumber("clientId", clientId);
			dataObject.AddString("clientType", clientType);
			dataObject.AddString("ipid", ipid);
			dataObject.AddNumber("protocolVersion", protocolVersion);
			dataObject.AddString("versionName", versionName);
			dataObject.AddString("hideGifts", hideGifts);
			if (phpToSfxVars != null)
			{
				dataObject.AddObject("phpToSfxVars", JsonHandler.ToDataObject(phpToSfxVars));
			}
		}

		public override string ToString()
		{
			return string.Format("[Login] zone={0} zid={1} protocolVersion={2}", zone, zid, protocolVersion);
		}
	}
}
