/*
 * Reads an "achieved" shout whose data element is a SmartFox object. Each property looks up one
 * key in that object on every read. When the object is absent, string properties return an empty
 * string and numeric ones return -1.
 */
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	[SmartFoxPacket]
	public class Achieved : StringXtResponseBase, ISmartFoxStringResponsePacket 
	{
		public const string Command = "achieved";
		
		/// <summary>
		/// SPath fills this from the packet's data slot; every getter below reads from it.
		/// </summary>
		[SPath(RoomPacketElementIndex.Data)]
		private SmartFoxDataObject data;
		
		public string achievementName
		{
			get {
				if (data != null)
				{
					return data.GetString("achievementName");
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// The seat comes from the "sit" key, and -1 stands for no data.
		/// </summary>
		public int seat
		{
			get {
				if (data != null)
				{
					return data.GetInt("sit");
				}
				return -1;
			}		
		}
		
		public string pictureUrl
		{
			get {
				if (data != null)
				{
					return data.GetString("picUrl");
				}
				return string.Empty;
			}		
		}
		
		public string zid
		{
			get {
				if (data != null)
				{
					return data.GetString("zid");
				}
				return string.Empty;
			}
		}
		
		public long feedPoints
		{
			get {
				if (data != null)
				{
					return data.GetLong("feedPoints");
				}
				return -1;
			}
		}
		
		public string iconUrl
		{
			get {
				if (data != null)
				{
					return data.GetString("iconUrl");
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// The description is read from the "playerText" key.
		/// </summary>
		public string description
		{
			get {
				if (data != null)
				{
					return data.GetString("playerText");
				}
				return string.Empty;
			}
		}
		
		public int achievementId
		{
			get {
				if (data != null)
				{
					return data.GetInt("achievementId");
				}
				return -1;
			}
		}
		
		/// <summary>
		/// Points are returned as the raw string, unlike the numeric values in the other
		/// properties.
		/// </summary>
		public string points
		{
			get {
				if (data != null)
				{
					return data.GetString("points");
				}
				return string.Empty;
			}
		}
		
		public long rewardBonus
		{
			get {
				if (data != null)
				{
					return data.GetLong("rewardBonus");
				}
				return -1;
			}
		}
		
		public override string commandKey {
			get { return Command; }
		}

	}
}
