/*
 * Reads the 'heartBeatRequest' packet, whose string field 4 holds a data object. Its id and type
 * are looked up by key each time they are read rather than stored.
 */
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// The 'heartBeatRequest' command response
	/// </summary>
	[SmartFoxPacket]
	public class HeartbeatRequest : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
	    /// <summary>
	    /// The command name.
	    /// </summary>
	    public const string Command = "heartBeatRequest";

		[SPath(4)]
		private SmartFoxDataObject Data;
		
		public long id
		{
			get
			{
				return Data.GetLong("id");
			}
		}
		
		public int type
		{
			get
			{
				return Data.GetInt("type");
			}
		}
		
		public override string commandKey
		{
			get { return Command; }
		}
		
	}
	
}
