using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;

namespace Wellezo.Casino.Platform.Network.State
{
	/// <summary>
	/// The login to the casino zone. It names the casino games extension, which answers with the
	/// JSON "loginRequest" reply instead of the poker zone's logOK.
	/// </summary>
	public class CasinoLogin : Login
	{
		public const string ExtensionKey = "ext";

		protected override void PopulateDataObject(SmartFoxDataObject dataObject)
		{
			base.PopulateDataObject(dataObject);
			dataObject.AddString(ExtensionKey, CasinoRequestBase.XtNameCasinoGame);
		}
	}
}
