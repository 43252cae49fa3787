/*
 * Marks the 'ladderGameHighScore' packet with no fields of its own, so its action key becomes
 * "xtRes-ladderGameHighScore" and the inherited Parse accepts any data.
 */
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
    [SmartFoxPacket]
    public class LadderGameHighScore : StringXtResponseBase, ISmartFoxStringResponsePacket
    {
        /// <summary>
        /// The command name
        /// </summary>
        public const string Command = "ladderGameHighScore";
        
        public override string commandKey
        {
            get { return Command; }
        }
    }
}
