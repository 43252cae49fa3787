using System;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
    /// <summary>
	/// Fold is sent by the server when indicating a player has folded
	/// </summary>
	[SmartFoxPacket]
	public class Fold : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		/// <summary>
		/// The command name
		/// </summary>
		public const string Command = "fold";
		/// <summary>
		/// The seat number of the folded player
		/// </summary>
		public int seatNumber;
		
		/// <summary>
		/// Gets the command key
		/// </summary>
		public override string commandKey
		{
			get { return Command; }
		}
		
		/// <summary>
		/// Parses the database object representing the message
		/// </summary>
		/// <param name="data">The message data</param>
		public override bool Parse(string[] data)
		{
			// Field 4 may arrive with a decimal part. Only the text before the first dot is
			// converted, so "3.0" gives seat 3. Non-numeric text throws FormatException, and a
			// null field gives 0.
			seatNumber = Convert.ToInt32( data[4].Split('.')[0] );
			return true;
		}
	}
}
