using System;
using System.Globalization;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Reply to findRoom. The body holds a "rooms" list, and only its first entry is used. That
	/// entry is one comma-separated string that must have exactly ExpectedDataLength (23) fields.
	/// </summary>
	[SmartFoxPacket]
	public class FindRoom : XmlXtResponseBase, ISmartFoxXmlResponsePacket, IXmlXtResponse
	{
		/// <summary>
		/// The command name
		/// </summary>
		public const string Command = "findRoom";
		
		//this is the max prize distribution value in the response, which is in percent
		private const float MaxPrize = 100f;
		//the number of segments in the data comma seperated list that we expect to receieve
		private const int ExpectedDataLength = 23;
		
		/// <summary>
		/// Gets the command key
		/// </summary>
		public override string commandKey
		{
			get { return Command; }
		}
		
		/// <summary>
		/// The room name to join
		/// </summary>
		public String roomName {get;private set;}
		
		/// <summary>
		/// The Id of the room, where findRoom tell us what to use for the "FastJoin" packet
		/// Run Time and Credits use this, 1.0 System does not.  
		/// </summary>
		public int roomIdToJoin {get;private set;}
		
		/// <summary>
		/// The room to look at's current user count in the room.  Warning, this is for the server side room instance not a music room. 
		/// </summary>
		public int userCount {get;private set;}
		
		/// <summary>
		/// The room max user count. Warning, this is for the server side room instance not a music room.
		/// </summary>
		public int maximumUserCount {get;private set;}
		
		/// <summary>
		/// The number of players in the room, this is for the music room only, the TOTAL of players
		/// </summary>
		public int numberOfPlayers {get;private set;}
		
		/// <summary>
		/// The room's small blind cost, for who ever needs it.
		/// </summary>
		public long smallBlind {get;private set;}
		
		/// <summary>
		/// The rooms' big blind cost, for you folks to have.
		/// </summary>
		public long bigBlind {get;private set;}
		
		/// <summary>
		/// The game type, i.e. "Sit and Go" or "Cash Games" or "CashZoom" or "Single Table" or "Hot Seat"
		/// </summary>
		public String gameType {get;private set;}
		
		/// <summary>
		/// The entry fee for tournaments.
		/// </summary>
		public long entryFee {get;private set;}
		
		/// <summary>
		/// The host fee for tournaments.  Might be 0 or NULL
		/// </summary>
		public long hostFee {get;private set;}
		
		/// <summary>
		/// The maximum buy in amount.  Stylized from developer code.
		/// </summary>
		public long maximumBuyIn {get;private set;}
		
		/// <summary>
		/// The maximum number of players in the room.
		/// </summary>
		public int maximumPlayers {get;private set;}
		
		/// <summary>
		/// The prize distribution for the entire tournament.  Array is between 0 and 1.  i.e. 20% would be 0.20
		/// </summary>
		public float[] prizeDistribution {get;private set;}
		
		/// <summary>
		/// Player is running friends tournaments, i.e. you have the host badge :)
		/// </summary>
		public bool isRunningTournamentTable {get;private set;}
		
		/// <summary>
		/// Is this a public room, for slotsLobby where they buy credits, etc.
		/// </summary>
		public bool isPublic {get;private set;}
		
		/// <summary>
		/// The group that this room belongs under.  Mostly for the Slots lobby.  i.e. 'Exclusive' or 'Featured' or 'Popular' or even 'Standard' (which is the default group)
		/// </summary>
		public string roomGroup {get;private set;}
		
		/// <summary>
		/// Has the game started already?
		/// </summary>
		public bool hasGameStarted {get;private set;}
		
		/// <summary>
		/// The minimum a player must have to join the game. For slots lobby, this theoretically equals entryFee
		/// </summary>
		public long minimumBuyIn {get;private set;}
		
		/// <summary>
		/// The type of room this is. Not localized. Used for client-side mod rules.
		/// </summary>
		public int roomTypeId { get; private set; }

		/// <summary>
		/// Parses the XML nodes into this response
		/// </summary>
		/// <returns>true if this successfully parses the node</returns>
		public override bool Parse()
		{
			SmartFoxDataList rooms = dataObject.GetItem<SmartFoxDataList>("rooms");
			string rawData = rooms.GetItem<string>(0);
			// Split does no unescaping. A comma inside a text field such as the room name shifts
			// every later field and changes the count, so the length check below rejects the
			// packet.
			string[] data = rawData.Split(',');
			
			//if we didnt recieve the exact length we expect to, then I dont want to go any further
			//since the client will break on some array out of bounds exception or something
			if(data.Length != ExpectedDataLength)
				return false;
			
			// Fields are read by fixed position, so the order here must match the server's. A
			// number too large for int or long raises OverflowException, which the FormatException
			// handler below does not catch.
			try {
				roomName = data[0];
				roomIdToJoin = int.Parse(data[1]);
				userCount = int.Parse(data[2]);
				maximumUserCount = int.Parse(data[3]);
				numberOfPlayers = int.Parse(data[4]);
				smallBlind = long.Parse(data[5]);
				bigBlind = long.Parse(data[6]);
				gameType = data[7];
				entryFee = long.Parse(data[8]);
				hostFee = long.Parse(data[9]);
				maximumBuyIn = long.Parse(data[10]);
				maximumPlayers = int.Parse(data[11]);
				
				// Prize shares are percentages separated by slashes and are scaled to fractions.
				// For example, "50/30/20" becomes {0.5, 0.3, 0.2}. An empty field gives one empty
				// entry, which float.Parse rejects, and that fails the whole parse.
				string prizeString = data[12];
				string[] prizes = prizeString.Split('/');
				prizeDistribution = new float[prizes.Length];
				for(int currPrizeIdx = 0, currPrizeIdxMax = prizes.Length; currPrizeIdx < currPrizeIdxMax; currPrizeIdx++)
				{
					prizeDistribution[currPrizeIdx] = float.Parse(prizes[currPrizeIdx], CultureInfo.InvariantCulture) / MaxPrize;
				}
				
				// Flags are exact, case-sensitive string matches. Fields 15, 16, 19 and 21 are
				// present but not read. Indices 17 to 22 require the full 23-field layout.
				isRunningTournamentTable = data[13] == "1";
				isPublic = data[14] == "Public";
				roomGroup = data[17];
				hasGameStarted = data[18] == "true" || data[18] == "1";
				minimumBuyIn = long.Parse(data[20]);
				roomTypeId = int.Parse(data[22]);

				return true;
			}
			catch(FormatException e) {
				// Properties assigned before the field that failed keep their new values even
				// though the method returns false.
				Singleton<Log>.instance.LogException( e, 
										"Encountered exception in FindRoom.Parse", "Network", "Smartfox" );
				return false;
			}
		}
		
		/// <summary>
		/// Explicit interface member that forwards to the base SetDataObject, so the body can be
		/// installed through IXmlXtResponse.
		/// </summary>
		bool IXmlXtResponse.SetDataObject(SmartFoxDataObject data)
		{
			return SetDataObject(data);
		}
	}

}
