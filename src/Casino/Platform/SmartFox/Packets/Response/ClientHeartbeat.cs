/*
 * Reads the "clientHeartbeat" data object, taking id, timeStamp and ping from the keys "i", "t"
 * and "p".
 */
using System;

using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	[SmartFoxPacket]
	public class ClientHeartbeat : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "clientHeartbeat";
		
		[SPath(RoomPacketElementIndex.Data)]
		private SmartFoxDataObject data;
		
		public int id {
			get;
			protected set;
		}
		
		public long timeStamp {
			get;
			protected set;
		}
		
		public long ping {
			get;
			protected set;
		}
		
		public override string commandKey {
			get {
				return Command;
			}
		}
		
		/// <summary>
		/// The string parameter hides the data field, so this.data names the object. Any exception
		/// during the lookups is logged and makes Parse return false, even if some properties were
		/// already set.
		/// </summary>
		public override bool Parse(string[] data)
		{
			if (this.data == null)
			{
				return false;
			}
			
			try
			{
				id = this.data.GetInt("i");
				timeStamp = this.data.GetLong("t");
				ping = this.data.GetLong("p");
			}
			catch (System.Exception exception)
			{
				Singleton<Log>.instance.LogException(exception, "Encountered exception in (Respose) ClientHeartbeat.Parse");
				return false;
			}
			
			return true;
		}
	}
}
