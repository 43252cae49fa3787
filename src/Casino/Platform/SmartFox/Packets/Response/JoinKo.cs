
using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Join failure packet. It is not an xt reply, so the action key is the bare "joinKO" instead
	/// of an "xtRes-" key.
	/// </summary>
	[SmartFoxPacket]
	public class JoinKo : XmlResponseBase, ISmartFoxXmlResponsePacket
	{
	    /// <summary>
	    /// The command name
	    /// </summary>
	    public const string Command = "joinKO";

		/// <summary>
		/// The error message from joining the room
		/// </summary>
		[XPath("/msg/body/error/@msg")]
		public string errorMessage;
		
        /// <summary>
        /// Gets the action key.
        /// NOTE : In the case of Join KO, we use the same command key to identify the packet.
        /// </summary>
        /// <value>
        /// The action key.
        /// </value>
        public override string actionKey
        {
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

	}

}
