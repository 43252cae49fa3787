using System.Security;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{	
	/// <summary>
	/// Represents a response to JSON formatted messages
	/// </summary>
	public abstract class JsonResponseBase : ISmartFoxPacket
	{
		/// <summary>
		/// The key to access the message body from the message node
		/// </summary>
		public const string BODY_KEY = "b";
		
		/// <summary>
		/// The key to access the message type from the message node
		/// </summary>
		public const string TYPE_KEY = "t";
		
		/// <summary>
		/// The key to access the message action from the message node
		/// </summary>
		public const string ACTION_KEY = "t";
		
		/// <summary>
		/// The key to access the room from the message node
		/// </summary>
		public const string ROOM_KEY = "r";
		
		/// <summary>
		/// The key to access the operation from the message node
		/// </summary>
		public const string OPERATION_KEY = "o";
			
		/// <summary>
		/// The key to access the command from the message node
		/// </summary>
		public const string COMMAND_KEY = "commandName";
	    
		/// <summary>
		/// The message type
		/// </summary>
		[JsonPath(TYPE_KEY)]
		public string messageType;
		
        /// <summary>
		/// The action
		/// </summary>
		[JsonPath(ACTION_KEY)]
		public string action;
		
		/// <summary>
		/// Gets the action key to assign a unique packet id for queueing.
		/// </summary>
		/// <value>
		/// The action key.
		/// </value>
		public abstract string actionKey { get; }
		
		/// <summary>
		/// Gets the command key
		/// </summary>
		/// <value>
		/// The command key.
		/// </value>
		public abstract string commandKey { get; }
		
		/// <summary>
        /// Parses the JSON node for values and assignes them to public properties.
        /// </summary>
        /// <param name="data">
        /// The JSON data object.
        /// </param>
        /// <returns>
        /// <c>true</c> if a valid packet is parsed.
        /// </returns>
		public virtual bool Parse(SmartFoxDataObject data)
		{
			// The default reads nothing and accepts every packet. Subclasses that need fields
			// override this and return false to reject the data.
			return true;
		}
	}
}
