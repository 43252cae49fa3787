using System;
using System.Collections.Generic;
using System.Xml;

using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Join success packet. Scalar fields come from the room variables by XPath. The user list is
	/// kept as raw nodes and turned into RoomUser objects on first access.
	/// </summary>
	[SmartFoxPacket]
	public class JoinOk : XmlResponseBase, ISmartFoxXmlResponsePacket
	{
	    /// <summary>
	    /// The command name
	    /// </summary>
	    public const string Command = "joinOK";

	    //the node index of the zId
	    private const int ZidNodeIndex = 0;
	    //the node index to get the variables from
	    private const int VariablesNodeIndex = 1;
	    //the node index to the full name from
	    private const int FullNameNodeIndex = 0;

	    /// <summary>
	    /// The room user info object
	    /// </summary>
	    public class RoomUser
	    {
	        /// <summary>
	        /// The user id <br /> xpath = "msg/body/uLs/u/@i"
	        /// </summary>
	        public string userId;

	        /// <summary>
	        /// Is the user a moderator <br /> xpath = "msg/body/uLs/u/@m"
	        /// </summary>
	        public bool isModerator;

	        /// <summary>
	        /// Is the user has a negative index (CLZ indexes) <br /> xpath = "msg/body/uLs/u/@s"
	        /// </summary>
	        public bool playerIndexIsNegative;

	        /// <summary>
	        /// The user's seat/player index <br /> xpath = "msg/body/uLs/u/@p"
	        /// </summary>
	        public int playerIndex;

	        /// <summary>
	        /// The user's zid <br /> xpath = "msg/body/uLs/u/n[0]/text()"
	        /// </summary>
	        public string zid;

	        /// <summary>
	        /// The user's full name <br /> xpath = "msg/body/uLs/u/n[1]/f/text()"
	        /// </summary>
	        public string fullName;
	    }

		/// <summary>
		/// The room id <br /> xpath="/msg/body/@r"
		/// </summary>
		[XPath("/msg/body/@r")]
		public int roomId;
		
		/// <summary>
		/// The stats url for lobby. <br />xpath = "/msg/body/vars/var[@n='statsUrl']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='statsUrl']/text()")]
		public string statsUrl;
		
		/// <summary>
		/// The adapter url. <br />xpath = "/msg/body/vars/var[@n='adapterUrl']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='adapterUrl']/text()")]
		public string adapterUrl;
		
		/// <summary>
		/// The name of this instance of a room. <br />xpath = "/msg/body/vars/var[@n='serverName']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='serverName']/text()")]
		public string serverName;
		
		/// <summary>
		/// The URL to the achievements lobby. <br />xpath = "/msg/body/vars/var[@n='achievementUrl']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='achievementUrl']/text()")]
		public string achievementUrl;
		
		/// <summary>
		/// The URL to the event stats webpage. <br />xpath = "/msg/body/vars/var[@n='eventStatsUrl']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='eventStatsUrl']/text()")]
		public string eventStatsUrl;
		
		/// <summary>
		/// The maximum amount of money that can be used to purchase into the game. <br />xpath = "/msg/body/vars/var[@n='maxBuyin']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='maxBuyin']/text()")]
		public long maxBuyIn;
		
		/// <summary>
		/// The minimum amount of money that can be used to purchase into the game. <br />xpath = "/msg/body/vars/var[@n='minBuyin']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='minBuyin']/text()")]
		public long minBuyIn;
		
		/// <summary>
		/// The maximum amount of players that can be in this room. <br />xpath = "/msg/body/vars/var[@n='maxPlayers']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='maxPlayers']/text()")]
		public int maxPlayers;
		
		/// <summary>
		/// The type of game this room contains. <br />xpath = "/msg/body/vars/var[@n='gameType']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='gameType']/text()")]
		public string gameType;
		
		/// <summary>
		/// The amount of time before a player will forceably have an action taken on behalf
		/// of themselves by the dealer. <br />xpath = "/msg/body/vars/var[@n='turnTimeout']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='turnTimeout']/text()")]
		public int turnTimeout;
		
		/// <summary>
		/// The amount of seats filled in this room. <br />xpath = "/msg/body/vars/var[@n='sitsFilled']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='sitsFilled']/text()")]
		public int seatsFilled;
		
		/// <summary>
		/// The amount of player's in the room excluding the dealer. <br />xpath = "/msg/body/vars/var[@n='numberOfPlayers']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='numberOfPlayers']/text()")]
		public int numberOfPlayers;
		
		/// <summary>
		/// The current blind size. <br />xpath = "/msg/body/vars/var[@n='bigBlind']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='bigBlind']/text()")]
		public int bigBlind;
		
		/// <summary>
		/// The type of room we are in. <br />xpath = "/msg/body/vars/var[@n='tableType']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='tableType']/text()")]
		public string tableType;
		
		/// <summary>
		/// The current small blind size. <br />xpath = "/msg/body/vars/var[@n='smallBlind']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='smallBlind']/text()")]
		public int smallBlind;
		
		/// <summary>
		/// The raw user list element. <br />xpath = "/msg/body/uLs/u"
		/// This value is not serialized into any command, you have to parse it after you recieve it
		/// with <see cref="Wellezo.Casino.Platform.SmartFox.Packets.Response.JoinOk.usersInRoom"/>
		/// </summary>
		[NonSerialized]
		[XPath("/msg/body/uLs/u")]
		public XmlNodeList rawUserList;
		
		/// <summary>
		/// This is the type of blind increase method this room will use. There are currently only 2 known patterns.<br />
		/// <code>'0' = use fixed 'Doubling' pattern</code><br />
		/// <code>'1' = use gradual linear increase pattern</code><br />
		/// takes on a null value if this has not been set
		/// <br />xpath = "/msg/body/vars/var[@n='blindPattern']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='blindPattern']/text()")]
		public int? blindPattern;
		
		/// <summary>
		/// This is the entrance fee this room will cost a user to enter the room and play.<br />
		/// takes on a null value if this has not been set
		/// <br />xpath = "/msg/body/vars/var[@n='entryFee']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='entryFee']/text()")]
		public long? entryFee;
		
		/// <summary>
		/// This is the percentage of the pot that the room owner takes as profit <br />
		/// takes on a null value if this has not been set
		/// <br />xpath = "/msg/body/vars/var[@n='hostFee']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='hostFee']/text()")]
		public int? hostFee;

		/// <summary>
		/// This is a string containing all of the prize distribution for the current pool of players. <br />
		/// takes on a null value if this has not been set
		/// <br />xpath = "/msg/body/vars/var[@n='prizes']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='prizes']/text()")]
		public string prizes;

		/// <summary>
		/// the current round that this room is on. <br />
		/// takes on a null value if this has not been set
		/// <br />xpath = "/msg/body/vars/var[@n='round']/text()"
		/// </summary>
		[XPath("/msg/body/vars/var[@n='round']/text()")]
		public int? round;

        /// <summary>
        /// Gets the action key.
        /// NOTE : In the case of Join OK, we use the same command key to identify the packet.
        /// </summary>
        /// <value>
        /// The action key.
        /// </value>
        public override string actionKey
        {
            // The same as the command, "joinOK", with no "xtRes" prefix.
            get { return Command; }
        }
        
        /// <summary>
        /// Gets the command key
        /// </summary>
        /// <value>
        /// The command key.
        /// </value>
        public override string commandKey
        {
            get { return Command; }
        }
		
		/// <summary>
		/// Is this packet from joining a lobby.
		/// This variable is being used this way to emulate the protocol client's code.
		/// </summary>
		/// <value>
		///   <c>true</c> if [is joining lobby]; otherwise, <c>false</c>.
		/// </value>
		public bool isJoiningLobby
		{
			// True only when statsUrl is present and non-empty. A game-room join is told apart
			// from a lobby join by statsUrl being absent.
			get { return !string.IsNullOrEmpty(statsUrl); }
		}
		
		private List<RoomUser> internalUsersInRoom;
		/// <summary>
		/// Gets the users in the room.
		/// </summary>
		/// <value>
		/// The users in room.
		/// </value>
		public List<RoomUser> usersInRoom
		{
		    get
		    {
		        // Parsed once. Later reads return the same list, even if rawUserList has changed
		        // since.
		        if(internalUsersInRoom == null)
		        {
		            ParseUserList();
		        }
				 
		        return internalUsersInRoom;
		    }
		}
		
		/// <summary>
		/// NOTE: This code has to be it's own member function, because our xml serializer will
		/// grab all public members and serialize them to the class, regardless of if the variable
		/// has the SerializeMember attribute.
		/// </summary>
		private void ParseUserList()
		{
			// Assigned before any node is read. An empty user list gives an empty, non-null list.
			// If reading a node throws, later reads return the partial list and do not retry.
			internalUsersInRoom = new List<RoomUser>();
			
			//by checking the count we can avoid construct the enumerator, if it doesnt exist
			if(rawUserList.Count > 0)
			{
				System.Collections.IEnumerator eNum = rawUserList.GetEnumerator();
				while(eNum.MoveNext())
				{
					XmlNode curUser = (XmlNode)eNum.Current;
					XmlAttributeCollection attrs = curUser.Attributes;
					
					RoomUser user = new RoomUser();
					// The attributes i, m, s and p are required. GetNamedItem returns null for a
					// missing one, and reading its Value then throws. m and s mean true only when
					// they equal 1.
					user.userId = attrs.GetNamedItem("i").Value;
					user.isModerator = (int.Parse(attrs.GetNamedItem("m").Value) == 1);
					user.playerIndexIsNegative = (int.Parse(attrs.GetNamedItem("s").Value) == 1);
					// Kept as sent. The s flag is recorded separately and is not applied to this
					// value.
					user.playerIndex = int.Parse(attrs.GetNamedItem("p").Value);
					
					//should have two nodes below where
					//first is the list of zIds (unused)
					XmlNode zidNode = curUser.ChildNodes[ZidNodeIndex];
					// The first child holds the zid. InnerText joins all text inside it.
					user.zid = zidNode.InnerText; //text node is contents of <n></n>
					
					//second is of a selection of variables
					XmlNode varNode = curUser.ChildNodes[VariablesNodeIndex];
					// The full name is the first child of the second child, so a user must have at
					// least two child nodes.
					XmlNode fnameNode = varNode.ChildNodes[FullNameNodeIndex];
					user.fullName = fnameNode.InnerText;
					
					internalUsersInRoom.Add(user);
				}
			}
		}
	}
}
