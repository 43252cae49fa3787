/*
 * Reads the 'requestHeartBeat' reply from the data object at string field 4. That object holds an
 * id of the form type:timestamp:roomId and a delay. Each id-based property splits the id again on
 * every read.
 */
using System;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// The 'requestHeartbeat' command response
	/// </summary>
	[SmartFoxPacket]
	public class Heartbeat : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
	    /// <summary>
	    /// The command name.
	    /// </summary>
	    public const string Command = "requestHeartBeat";

		[SPath(4)]
		private SmartFoxDataObject Data;
		
		public string id
		{
			get
			{
				return Data.GetString("id");
			}
		}
		
		public int type
		{
			get
			{
				// For an id of "2:1500:37", type is 2, timestamp is 1500 and roomId is 37; an id
				// with fewer parts throws on the missing index.
				string[] idParams = id.Split(':');
				return Convert.ToInt32( idParams[0] );
			}
		}
		
		public long timestamp
		{
			get
			{
				string[] idParams = id.Split(':');
				return Convert.ToInt64( idParams[1] );
			}
		}
		
		public int roomId
		{
			get
			{
				string[] idParams = id.Split(':');
				return Convert.ToInt32( idParams[2] );
			}
		}
		
		public long delay
		{
			get
			{
				return Data.GetLong("delay");
			}
		}
		
		public override string commandKey
		{
			get { return Command; }
		}
		
	}
	
}
