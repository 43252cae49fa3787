/*
 * Credits the spin's payout to the player's chips on entering. It then runs a two-step handshake
 * with the UI: PayoutInitiated is broadcast, and PayoutLabelReady swaps in the PayingOutCompleted
 * command and broadcasts PayoutLinesInitiated. PayingOutCompleted then returns the machine to the
 * stopped state. Each command is removed once handled, so each runs at most once per state
 * instance.
 */
using Wellezo.Casino;
using Wellezo.Poker.Slots.Common.Auth;
using Wellezo.Poker.Slots.Common.Model;
using Wellezo.Poker.Slots.Common.Smartfox.Packets.Response;
using UnityEngine;

namespace Wellezo.Poker.Slots.Common.UI.States
{
    public class SlotsUIPayingOutState : SlotsUIState
    {
        private const string Name = "SlotsUIPayingOutState";
        public override string name { get { return Name; } }

        public SlotsUIPayingOutState(SlotsUIStateMachine machine) : base(machine)
        {
            AddSupportedCommand("PayoutLabelReady", OnPayoutLabelReady);
        }
        
        public override void OnEnter()
        {
            SlotMachineModel machine = stateMachine.slotMachineModel;
            SlotsSpin response = stateMachine.slotMachineModel.spinResponse;
            SlotsUserData userData = SlotsUserData.instance;
            
            // Payout can be called from somewhere else other than a cash spin. Instead of keeping
            // track of that, simply don't update chips in a free spin
            if (machine.currentMachineInfo.machineType != "NORMAL")
            {
                // On machines other than NORMAL, payouts accumulate in runningTotal, and chips are
                // credited only when spinsLeft reaches 0. For example, payouts of 50, 30 and 20
                // with spinsLeft 2, 1 and 0 credit 100 plus whatever runningTotal already held,
                // all on the last spin.
                if (response.spinsLeft > 0)
                {
                    // Just accumulate a running total
                    machine.runningTotal += response.payout;
                }
                else
                {
                    // this is the last spin of the bonus, instead of resetting, just add
                    machine.runningTotal += response.payout;
                    userData.SetChips(userData.chips + machine.runningTotal);
                }
            }
            else
            {
                // Normal machines credit each payout immediately.
                userData.SetChips(userData.chips + response.payout);
            }

            stateMachine.BroadcastFSMEvent("PayoutInitiated");
        }
        
        private bool OnPayoutLabelReady(string cmdName, object data)
        {
            RemoveSupportedCommand("PayoutLabelReady");
            
            // PayingOutCompleted is registered only after the label is ready. Before that,
            // HandleResponse would log it as unhandled.
            AddSupportedCommand("PayingOutCompleted", OnPayingOutCompleted);
            stateMachine.BroadcastFSMEvent("PayoutLinesInitiated");
            
            return true;
        }

        private bool OnPayingOutCompleted(string cmdName, object data)
        {
            RemoveSupportedCommand("PayingOutCompleted");

            Log.instance.Channel(SlotsUIStateMachine.LogChannel, "Payout has completed in SlotsUIPayingOutState");
            stateMachine.RequestState(new SlotsUIStoppedState(stateMachine));
            
            return true;
        }
    }
}
