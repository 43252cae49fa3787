/*
 * Maps the mastery-level shout by position. The element just before the data slot is the level-up
 * flag, followed by the level, the progress and the progress maximum.
 */
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	[SmartFoxPacket]
	public class CompetitionEventsMasteryLevelUpdate : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "competitionEventsMasteryLevelUpdate";
		
		[SPath(RoomPacketElementIndex.Data - 1)]
		public bool hasLeveledUp;
		
		[SPath(RoomPacketElementIndex.Data)]
		public int masteryLevel;		

		[SPath(RoomPacketElementIndex.Data + 1)]
		public int progress;
		
		[SPath(RoomPacketElementIndex.Data + 2)]
		public int progressMax;
		
		public override string commandKey 
		{
			get { return Command; }
		}

	} // end class CompetitionEventsMasteryLevelUpdate
}
