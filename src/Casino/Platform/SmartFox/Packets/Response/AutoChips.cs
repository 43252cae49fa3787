/*
 * Exposes the "autoChips" shout. SPath fills the data element as a SmartFox object, and each
 * property reads one key from it on every access.
 */
using System.Text;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Packet class for the genericBankroll auto rebuy response.
	/// </summary>
	[SmartFoxPacket]
	public class AutoChips : StringXtResponseBase, ISmartFoxStringResponsePacket 
	{
		#region Statics
		public const string Command = "autoChips";
		public const string rebuyType = "autoBuyIn";
		#endregion

		/// <summary>
		/// The getters read this without a null check, so they need the data element to have been
		/// filled.
		/// </summary>
		[SPath(RoomPacketElementIndex.Data)]
		private SmartFoxDataObject data;
		
		#region Properties

		public long amount 
		{ 
			get { return data.GetLong("amount"); }
		}
		
		public string zid
		{
			get { return data.GetString("zid"); }
		}
		
		public int seatNumber
		{
			// The seat number is read from the "sitNo" key.
			get { return data.GetInt("sitNo"); }
		}
		
		public string type
		{
			get { return data.GetString("type"); }
		}
		
		public override string commandKey 
		{ 
			get { return Command; }
		}
		#endregion
		
	}
}
