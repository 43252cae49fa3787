
using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	[SmartFoxPacket]
	public class LeaveRoom : XmlResponseBase, ISmartFoxXmlResponsePacket
	{
	    /// <summary>
	    /// The command name
	    /// </summary>
	    public const string Command = "leaveRoom";

		/// <summary>
		/// The room id we left
		/// </summary>
		[XPath("/msg/body/rm/@id")]
		public string roomId;
		
        /// <summary>
        /// Gets the action key.
        /// NOTE : In the case of Leave Room, we use the same command key to identify the packet.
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
