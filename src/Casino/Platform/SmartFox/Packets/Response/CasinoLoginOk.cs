/*
 * XML response keyed by "loginRequest". The explicit IXmlXtResponse.SetDataObject forwards to the
 * inherited SetDataObject, so a call through the interface gets the base behaviour.
 */
using Wellezo.Casino.Platform;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	//Sample
	//"<msg t='sys'><body action='loginOK' r='0'><login n='player2' /></body></msg>"
	
	public class CasinoLoginOk : XmlXtResponseBase, ISmartFoxXmlResponsePacket, IXmlXtResponse
	{
		#region Statics
		public const string Command = "loginRequest";
		#endregion
		
		#region Properties
		public override string commandKey 
		{ 
			get { return Command; }
		}
		#endregion
		
		bool IXmlXtResponse.SetDataObject(SmartFoxDataObject data)
		{
			return SetDataObject(data);
		}
	}
}
