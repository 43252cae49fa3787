/*
 * Maps an "allin" shout by fixed positions: element 4 is the seat, element 5 the amount bet and
 * element 6 the chips the player has left.
 */
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// All in packet class
	/// </summary>
	[SmartFoxPacket]
	public class AllIn : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		#region Statics
		public const string Command = "allin";
		#endregion

		#region Properties
		[SPath(4)]
		public int seatNumber;
		
		[SPath(5)]
		public long betAmount;
		
		[SPath(6)]
		public long remainingChips;
		
		public override string commandKey 
		{ 
			get { return Command; }
		}
		#endregion
		
	}
}
