using Wellezo.Casino.Platform;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Packet class that is sent when the room already has a shootout going on.
	/// </summary>
	[SmartFoxPacket]
	public class AlreadyPlayingShootout : StringXtResponseBase, ISmartFoxStringResponsePacket 
	{
		#region Statics
		public const string Command = "alreadyPlayingShootout";
		#endregion
	
		#region Methods		
		/// <summary>
		/// No payload fields are read, so the command name alone identifies this packet.
		/// </summary>
		public override string commandKey 
		{ 
			get { return Command; }
		}
		#endregion
		
	} 
}
