using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Response packet sent when round skipping costs more than the available gold
	/// </summary>
	[SmartFoxPacket]
	public class BuyRoundSkippingTooExpensive : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		#region Statics
		public const string Command = "buyRoundSkippingTooExpensive";
		#endregion		

		#region Properties
		/// <summary>
		/// Price and available gold come from two consecutive elements, and both are read as int.
		/// </summary>
		[SPath(RoomPacketElementIndex.Data)]
		public int price;
		
		[SPath(RoomPacketElementIndex.Data+1)]
		public int availableGold;
		
		public override string commandKey 
		{ 
			get { return Command; }
		}
		#endregion		
	}
}
