/*
 * Maps a "buddyRequest" shout by position. Starting at the data element come five consecutive
 * values that SPath fills: the shout id, zid, name, profile picture and large profile picture.
 */
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	[SmartFoxPacket]
	public class BuddyRequest : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		#region statics
		public const string Command = "buddyRequest";
		#endregion
		
		[SPath(RoomPacketElementIndex.Data)]
		public int shoutId;
		
		[SPath(RoomPacketElementIndex.Data + 1)]
		public string zid;
		
		[SPath(RoomPacketElementIndex.Data + 2)]
		public string name;
		
		[SPath(RoomPacketElementIndex.Data + 3)]
		public string profilePicture;
		
		[SPath(RoomPacketElementIndex.Data + 4)]
		public string largeProfilePicture;
		
		public override string commandKey 
		{
			get { return Command; }
		}

	} // end class BuddyRequest
}
