using System;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Represents a response to xml string formatted messages
	/// </summary>
	/// <remarks>
	/// This message responsed received a string-formmated packet
	/// </remarks>
	public abstract class StringResponseBase : ISmartFoxPacket
	{
		/// <summary>
		/// The message type
		/// </summary>
		[SPath(1)]
		public String messageType;
		
		/// <summary>
		/// The message command 
		/// </summary>
		[SPath(2)]
		public String command;
		
		/// <summary>
		/// The action
		/// </summary>
		/// <value>
		/// The action.
		/// </value>
		public abstract string action { get; set; }
		
		/// <summary>
		/// Gets the action key.
		/// This value is used a unique key to pack messages for queueing.
		/// </summary>
		/// <value>The action key.</value>
		public abstract string actionKey { get; }
		
		/// <summary>
		/// Gets the command key.
		/// This action is used as a key to handle the messages once unpacked from the queue.
		/// </summary>
		/// <value>The command key.</value>
		public abstract string commandKey { get; }
		
		/// <summary>
		/// Parses the string node for values and assignes them to publice properties.
		/// </summary>
		/// <param name="data">Any parametized data sent with the packet.</param>
		/// <returns>Returns true if the packet was able to be succussfully parsed.</returns>
		public virtual bool Parse( string[] data )
		{
			// The default reads nothing and accepts every packet. Subclasses override it to read
			// fields and return false to reject.
			return true;
		}
	}
	
	/// <summary>
	/// A "xt" command message (XtReq).
	/// </summary>
	public class StringXtResponse : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
	    /// <summary>
	    /// Create a new StringXtResponse.
	    /// NOTE: This class is a simple extension of StringXtResponseBase that(currently) adds no functionality whatsoever.
	    ///       It is used as a place holder for an "xt" type protocol packet where we don't really know what the specific command is.
	    /// </summary>
	    /// <see cref="ISmartFoxPacket"/>
	    public StringXtResponse() : base()
	    {
	    }

        /// <summary>
        /// Gets the command key
        /// </summary>
        /// <value>
        /// The command key.
        /// </value>
        public override string commandKey
        {
           //the command will be read from the body of the packet
            get { return string.Empty; }
        }
	}

	/// <summary>
	/// A "xt" command message (XtReq).
	/// </summary>
	public abstract class StringXtResponseBase : StringResponseBase
	{
	    /// <summary>
	    /// Prefix for action keys. For example, Fold's key is "xtRes-fold", and StringXtResponse,
	    /// whose command is empty, gets plain "xtRes".
	    /// </summary>
	    private const string CMD_RESPONSE = "xtRes";

	    /// <summary>
	    /// Create a new StringXtResponse.
	    /// </summary>
	    /// <see cref="ISmartFoxPacket"/>
	    public StringXtResponseBase() : base()
	    {
	    }
		
	    /// <summary>
	    /// Gets the message response action.
	    /// </summary>
	    /// <value>
	    /// The action.
	    /// </value>
	    public override string action
	    {
	        get { return CMD_RESPONSE; } 
	        // The setter discards its value, so action always reads "xtRes".
	        set { }
	    }
		
		/// <summary>
		/// Gets the message response action key.
		/// </summary>
		/// <value>The action.</value>
		public override string actionKey
        {
            get 
            {
                string command = commandKey;
                // An empty command gives the bare prefix, so every packet without a command shares
                // one queue key.
                return string.IsNullOrEmpty(command) == false ? string.Format( "{0}-{1}", CMD_RESPONSE, command ) : CMD_RESPONSE;
            }
        }
	}
}
