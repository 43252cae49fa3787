/*
 * Pushes a seat number into the sibling PlayMaker FSM's SeatNumber variable, then fires
 * PokerRefreshTable on that same FSM.
 */
namespace Wellezo.Poker.UI.Screens
{
    using UnityEngine;
    using Wellezo.Casino;

    public class FSMSeatScript : SeatNumberListener
    {
        public override void SetSeatNumber(int seatNumber)
        {
            PlayMakerFSM fsm = this.GetComponent<PlayMakerFSM>();
            if (fsm == null)
            {
                Log.instance.Error("FSM not found! " + this.gameObject.name);
                return;
            }

            // A missing variable is logged, but the refresh event still fires with the variable's
            // old value.
            var seat = fsm.FsmVariables.FindFsmInt("SeatNumber");
            if (seat != null)
            {
                seat.Value = seatNumber;
            }
            else
            {
                Log.instance.Error("FSM seat variable not found! " + this.gameObject.name);
            }

            fsm.Fsm.Event("PokerRefreshTable");
        }
    }
}
