using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
    /// <summary>
    /// Logout packet with no fields. Both the action and command keys are the bare "logout".
    /// </summary>
    [SmartFoxPacket]
    public class Logout : XmlResponseBase, ISmartFoxXmlResponsePacket
    {
        /// <summary>
        /// The command name
        /// </summary>
        public const string Command = "logout";

        /// <summary>
        /// Gets the action key.
        /// NOTE : In the case of Logout, we use the same command key to identify the packet.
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
