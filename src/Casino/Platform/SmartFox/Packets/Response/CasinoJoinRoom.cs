/*
 * JSON response for "JoinCasinoRoom" with no fields of its own. ToString puts the class name in
 * brackets before the inherited action value.
 */
using Wellezo.Casino.Platform;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	[SmartFoxPacket]
	public class CasinoJoinRoom : JsonXtResponseBase, ISmartFoxJsonResponsePacket
	{
		#region Statics
		public const string Command = "JoinCasinoRoom";
		#endregion
		
		#region Properties
		public override string commandKey 
		{ 
			get { return Command; }
		}
		#endregion
		
		#region Methods
		public override string ToString()
		{
			return "[CasinoJoinRoom] " + action;
		}
		#endregion
    } // end class CasinoJoinRoom
}
