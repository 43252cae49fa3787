using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
    /// <summary>
	/// Model for Gold Update
	/// </summary>
	[SmartFoxPacket]
	public class GoldUpdate : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		/// <summary>
		/// The command name
		/// </summary>
		public const string Command = "goldUpdate";
		/// <summary>
		/// The players new gold balance after purchasing gifts from message main
		/// </summary>
		[SPath(4)]
		public int gold;
		
		/// <summary>
		/// Gets the command key
		/// </summary>
		public override string commandKey
		{
			// Adds only the command key. gold is an int taken from message field 4.
			get { return Command; }
		}
	}
}
