/*
 * Holds the hyperJoin reply's server, room, room type, signature and timestamp, read from string
 * fields 4 through 8; the nullable types let an absent value stay null.
 */
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// The hyper join response
	/// </summary>
	[SmartFoxPacket]
	public class HyperJoin : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		[SPath(4)]
		public int? server;

		[SPath(5)]
		public int? room;

		[SPath(6)]
		public int? roomType;

		[SPath(7)]
		public string signature;

		[SPath(8)]
		public long? timestamp;
		
		/// <summary>
		/// The command name
		/// </summary>
		public static string Command = "hyperJoin";

		/// <summary>
		/// A null room means no room was found.
		/// </summary>
		public bool roomFound
		{
			get { return room != null; }
		}

		public override string commandKey
		{
		    get { return Command; }
		}
	}
}
