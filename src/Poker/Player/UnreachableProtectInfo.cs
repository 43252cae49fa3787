using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Poker.Player
{
    /// <summary>
    /// Player's info for usage/status of Unreachable Protect for this session.
    /// Received as part of TableResponse.
    /// </summary>
    public class UnreachableProtectInfo
    {
        /// <summary>
        /// Copies every field from the table response, so later changes to the packet do not reach
        /// this object.
        /// </summary>
        public UnreachableProtectInfo(TableResponse.UnreachableProtectInfo unreachableProtectInfo)
        {
            handCompleted = unreachableProtectInfo.handCompleted;
            usedUnreachableProtects = unreachableProtectInfo.usedUnreachableProtects;
            maxUnreachableProtects = unreachableProtectInfo.maxUnreachableProtects;
            chipDelta = unreachableProtectInfo.chipDelta;
        }

        /// <summary>
        /// True when the previous hand finished; chipDelta applies only in that case.
        /// </summary>
        public bool handCompleted { get; private set; }
        /// <summary>
        /// Num of Unreachable Protects used so far in this session (going out of the table).
        /// </summary>
        public int usedUnreachableProtects { get; private set; }
        /// <summary>
        /// Max Unreachable Protects this player can use in this session (going out of the table).
        /// </summary>
        public int maxUnreachableProtects { get; private set; }
        /// <summary>
        /// If the previous hand was completed, this is the net change to the player's stack.
        /// Used to undo the effects of the last hand if the player got a no_show.
        /// </summary>
        public long chipDelta { get; private set; }
    }
}
