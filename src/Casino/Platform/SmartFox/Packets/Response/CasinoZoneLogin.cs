/*
 * JSON response for the "loginRequest" command; it adds nothing beyond its command key.
 */
using Wellezo.Casino.Platform;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	[SmartFoxPacket]
	public class CasinoZoneLogin : JsonXtResponseBase, ISmartFoxJsonResponsePacket
	{
		public const string Command = "loginRequest";
		
		public override string commandKey
		{
			get { return Command; }
		}
	} 
}
