using System.Collections.Generic;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
    /// <summary>
	/// Model for Gift information when requested
	/// </summary>
	[SmartFoxPacket]
	public class GetGiftInfo : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		/// <summary>
		/// The command name
		/// </summary>
		public const string Command = "giftInfo3";
		/// <summary>
		/// List of Gifts and their associated metadata 
		/// </summary>
		[SPath(4)]
		public SmartFoxDataList Gifts;
		
		/// <summary>
		/// Gets the command key
		/// </summary>
		public override string commandKey
		{
			// Command is giftInfo3, separate from GiftPrices. Gifts is kept as an untyped list
			// taken from message field 4, and callers read the entries themselves.
			get { return Command; }
		}
	}
}
