
using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Login failure sent as a system message. Its action key is the bare "logKO", while LogKo's
	/// key works out to "xtRes-logKO", so the two never share a queue key.
	/// </summary>
	[SmartFoxPacket]
	public class LogSystemKo : XmlResponseBase, ISmartFoxXmlResponsePacket
	{
	    /// <summary>
	    /// The command name
	    /// </summary>
	    public const string Command = "logSystemKO";

		/// <summary>
		/// The error message from the attempted login
		/// </summary>
		[XPath("/msg/body/login/@e")]
		public string errorString;
		
        /// <summary>
        /// Gets the action key.
        /// NOTE : In the case of Log Failure, the SFServer will respond with an action of 'logKO'.
        /// </summary>
        /// <value>
        /// The action key.
        /// </value>
        public override string actionKey
        {
            get { return "logKO"; }
        }
        
        //the command will be read from the body of the packet
        /// <summary>
        /// Gets the command key
        /// </summary>
        /// <value>
        /// The command key.
        /// </value>
        public override string commandKey
        {
        	// Empty, so the command is taken from the packet body.
        	get { return string.Empty; }
        }

	}

}
