/*
 * Marker response for the "clear" shout; it carries no fields beyond its command key.
 */
using Wellezo.Casino.Platform;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	[SmartFoxPacket]
	public class Clear : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		#region Statics
		public const string Command = "clear";
		#endregion
		
		#region Properties	
		public override string commandKey 
		{ 
			get { return Command; }
		}
		#endregion
		
	} // end class Clear
}
