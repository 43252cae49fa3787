using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Utility.Notifications;

namespace Wellezo.Poker.Table.State
{
    /// <summary>
    /// The pot has been awarded and the winners are shown. The table stays here until it is
    /// cleared or the next hand is dealt, and then plays on in PlayingState.
    /// </summary>
    public class WinState : TableState
    {
        public const string StateName = "WinState";

        public WinState(TableStateMachine tableStateMachine)
            : base(tableStateMachine)
        {
            AddCommonHandlers();
            SetResponseHandler(Clear.Command, OnClear);
            SetResponseHandler(DealHoleCards.Command, OnNextHand);
        }

        public override string name
        {
            get { return StateName; }
        }

        private bool OnClear(string command, ISmartFoxPacket packet)
        {
            PlayingState playing = new PlayingState(tableStateMachine);
            tableStateMachine.RequestState(playing);
            return playing.HandleResponse(command, packet);
        }

        /// <summary>
        /// The next hand was dealt without the table being cleared first: clear it, then deal.
        /// </summary>
        private bool OnNextHand(string command, ISmartFoxPacket packet)
        {
            PlayingState playing = new PlayingState(tableStateMachine);
            tableStateMachine.RequestState(playing);
            playing.HandleResponse(Clear.Command, null);
            return playing.HandleResponse(command, packet);
        }
    }
}
