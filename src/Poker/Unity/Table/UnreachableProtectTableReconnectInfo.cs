using Wellezo.Casino.Smartfox;
using Wellezo.Casino.StateMachine;
using Wellezo.Poker.Player;
using Wellezo.Poker.Unity.JumpPoker;

namespace Wellezo.Poker.Unity.Table
{
    /// <summary>
    /// Container for all info passed from the Unreachable Protect server RESPECT to the client.
    /// </summary>
    public class UnreachableProtectTableReconnectInfo
    {
        /// <summary>
        /// Indicates case of Unreachable Protect removal from player's account.
        /// </summary>
        public readonly UnreachableProtectReconnectCase reconnectCase;
        /// <summary>
        /// Chips won or lost by the player during the hand in which they left the table.
        /// </summary>
        public readonly long handChipsDelta;

        /// <param name="reconnectCase">Case of Unreachable Protect to show in the popup.</param>
        /// <param name="handChipsDelta">Chips won or lost by the player during the hand in which they left table; 0 if unknown.</param>
        public UnreachableProtectTableReconnectInfo(UnreachableProtectReconnectCase reconnectCase, long handChipsDelta)
        {
            // A zero handChipsDelta can mean either an unknown delta or a hand with no net change.
            this.reconnectCase = reconnectCase;
            this.handChipsDelta = handChipsDelta;
        }
    }
}
