using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	[SmartFoxPacket]
	public class LogOk : XmlXtResponseBase, ISmartFoxXmlResponsePacket, IXmlXtResponse
	{
	    /// <summary>
	    /// The command name
	    /// </summary>
	    public const string Command = "logOK";

		/// <summary>
		/// -1 in rejoinRoom means there is no rejoin. rejoinTime, rejoinType and rejoinPass then
		/// return -1, -1 and an empty string without reading their keys, so those keys may be
		/// missing.
		/// </summary>
		private const int RejoinTypeNone = -1;
		
		/// <summary>
		/// The rejoin room id for when we aren't rejoining 
		/// </summary>
		public const int RejoinRoomNone = -1;

		private const int RejoinTimeNone = -1;
		
		/// <summary>
		/// The rejoin room id to use when we are trying to do a rejoin
		/// </summary>
		public int rejoinRoom
		{
			get
			{
				// Read again on every access, including by the three dependent properties below.
				return dataObject.GetInt("rejoinRoom");
			}
		}
		
		/// <summary>
		/// The seconds in a unix timestamp type of time value since rejoin wasn't valid, e.g. If offline for one week, it would/should take 7*24*3600 = 604800
		/// </summary>
		public long rejoinTime
		{
			get
			{
				if(rejoinRoom == RejoinRoomNone)
					return RejoinTimeNone;
				
				return dataObject.GetLong("rejoinTime");
			}
		}
		
		/// <summary>
		/// Number of users currently online
		/// </summary>
		public int usersOnline
		{
			get { return dataObject.GetInt("usersOnline"); }
		}
		
		
		/// <summary>
		/// The rejoin type option the player can pick from.
		/// -1 = Rejoin Type None
		/// 0 = Rejoin Type Play (re-enter)
		/// 1 = Rejoin Type Modifying (leave confirm)
		/// 2 = Rejoin Type Trivial (no play)
		/// </summary>
		public int rejoinType
		{
			get
			{														
				// The literal -1 here is the same value as RejoinRoomNone.
				if(rejoinRoom == -1)
					return RejoinTypeNone;
					
				return dataObject.GetInt("rejoinType");
			}
		}
		
		/// <summary>
		/// The users email that was logged in. 
		/// </summary>
		public string zid
		{
			// The zid comes from the "email" key.
			get { return dataObject.GetString("email"); }
		}
		
		/// <summary>
		/// The users name
		/// </summary>
		public string name
		{
			get { return dataObject.GetString("name"); }
		}
		
		/// <summary>
		/// May be 0, if the player has already received their daily bonus
		/// </summary>
		public int bonus
		{
			get { return dataObject.GetInt("bonus"); }
		}
		
		/// <summary>
		/// The number of points this user has.  Points are seperate from gold.
		/// </summary>
		public long points
		{
			get { return dataObject.GetLong("points"); }
		}
		
		/// <summary>
		/// The rejoin password to use when doing a rejoin
		/// </summary>
		public string rejoinPass
		{
			get
			{
				if(rejoinRoom == RejoinRoomNone)
					return string.Empty;
				
				return dataObject.GetString("rejoinPass");
			}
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
		/// Explicit interface member that forwards to the base SetDataObject.
		/// </summary>
		bool IXmlXtResponse.SetDataObject(SmartFoxDataObject data)
		{
			return SetDataObject(data);
		}
	}
}
