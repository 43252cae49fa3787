using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Flop is sent by the server when the dealer deals the flop three community cards that will be
	/// used by all players to calculate their best five card hand.
	/// </summary>
	[SmartFoxPacket]
	public class Flop : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		/// <summary>
		/// The command name
		/// </summary>
		public const string Command = "flop";
		
		/// <summary>
		/// The flop community card count (3 cards)
		/// </summary>
		public const int CardCount = 3;
		
		//indices into deal data
		/// <summary>
		/// Element of the message data that represents the card1 rank.
		/// </summary>
		private const int Card1RankIndex = 4; 
		/// <summary>
		/// Element of the message data that represents the card1 suit.
		/// </summary>
		private const int Card1SuitIndex = 5; 
		
		/// <summary>
		/// Element of the message data that represents the card2 rank.
		/// </summary>
		private const int Card2RankIndex = 6;
		/// <summary>
		/// Element of the message data that represents the card2 suit.
		/// </summary>
		private const int Card2SuitIndex = 7;
		
		/// <summary>
		/// Element of the message data that represents the flop3 rank.
		/// </summary>
		private const int Card3RankIndex = 8;
		/// <summary>
		/// Element of the message data that represents the flop3 suit.
		/// </summary>
		private const int Card3SuitIndex = 9;
		
		/// <summary>
		/// Cards array of the flop community cards 
		/// </summary>
		public SmartfoxCard[] cards;
		
		/// <summary>
		/// Create a new Flop.
		/// </summary>
		/// <see cref="ISmartFoxPacket"/>
		public Flop()
		{
			// The array is allocated once with three slots. Each Parse overwrites them, so a
			// reused instance loses the previous flop.
			cards = new SmartfoxCard[CardCount];
		}
		
		/// <summary>
		/// Gets the command key
		/// </summary>
		public override string commandKey
		{
			get { return Command; }
		}
		
		/// <summary>
		/// Parses the database object representing the message.
		/// </summary>
		/// <param name="data">The message data</param>
		/// <returns>true if this successfully parses the node</returns>
		public override bool Parse(string[] data)
		{
			// Message fields 4 to 9 hold rank and suit pairs for the three cards in order. There
			// is no length check, so fewer than ten fields throws IndexOutOfRangeException. Parse
			// returns true whatever the three card Parse calls produce.
			cards[0] = SmartfoxCard.Parse(data[Card1RankIndex], data[Card1SuitIndex]);
			cards[1] = SmartfoxCard.Parse(data[Card2RankIndex], data[Card2SuitIndex]);
			cards[2] = SmartfoxCard.Parse(data[Card3RankIndex], data[Card3SuitIndex]);
			
			return true;
		}
	}	
}
