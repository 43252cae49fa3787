using Wellezo.Casino.Platform;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// All in won packet class
	/// </summary>
	[SmartFoxPacket]
	public class AllInWonShout : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		#region Statics
		public const string Command = "allInWonShout";
		#endregion
	
		#region Methods		
		/// <summary>
		/// Declares no fields of its own, so the command name alone identifies this packet.
		/// </summary>
		public override string commandKey 
		{ 
			get { return Command; }
		}
		#endregion
		
	} // end class AllInWonShout
}
