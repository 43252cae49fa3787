/*
 * Drives the winnings label of a slot machine. On a winnings change, it shows a localized
 * try-again text when the spin did not pay and stores the change as PlayMaker event int data.
 * UpdatePayout then counts the label up, either to the spin's whole payout or by a single payout
 * entry.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using UnityEngine;
using Wellezo.Poker.Slots.Common.Model;

namespace Wellezo.Poker.Slots.Common.UI.Listeners
{
    public class SlotsWinningsAmountChangedListener : SlotsLabelIncrementer
    {
        private const string LogChannel = "SlotsDebug";

		public override void Start() 
		{
			base.Start();
			stateMachine.slotMachineModel.WinningsChanged += this.OnWinningsChanged;		
		}

		void OnDestroy()
		{
			if(this.stateMachine != null && this.stateMachine.slotMachineModel != null)
			{
				this.stateMachine.slotMachineModel.WinningsChanged -= this.OnWinningsChanged;		
			}
		}
		
		protected void OnWinningsChanged(long oldWinnings, long newWinnings)
		{
			// The difference is cast to int for PlayMaker. For example, winnings going from 100 to
			// 350 store 250.
			long payoutDifference = newWinnings - oldWinnings;
			this.UpdateWinLabel();
			HutongGames.PlayMaker.Fsm.EventData.IntData = (int)payoutDifference;
		}

		public void UpdateWinLabel()
		{
		    // Only the no-win case writes the label here. A positive payout is left for
		    // UpdatePayout to count up.
		    if (this.stateMachine.slotMachineModel.spinResponse == null || this.stateMachine.slotMachineModel.spinResponse.payout <= 0)
		    {
		        SetLabelText("ic.slots.winnings.try_again".ZLocalize());
		    }
		}

        public void UpdatePayout(int payoutIndex, bool isInAutoSpin, string machineType)
        {
            var response = stateMachine.slotMachineModel.spinResponse;

            // Logs each payout entry to the debug channel first. A null response or an empty list
            // logs nothing.
            for (int i = 0; response != null && i < response.payoutEntries.Count; i++)
            {
                Singleton<Log>.instance.Channel(LogChannel, "payoutEntry[{0}]: type = {1}, amount = {2}", i,
                    response.payoutEntries[i].payoutType, response.payoutEntries[i].payoutAmount);
            }

            if (response != null)
			{
			    // In auto-spin, or on any machine type other than "NORMAL", the label jumps to the
			    // spin's total payout. Otherwise it rises only by the entry at payoutIndex, so a
			    // caller stepping through indexes 0, 1, 2 adds each entry in turn. A null response
			    // changes nothing.
			    if (isInAutoSpin || machineType != "NORMAL")
                {
                    IncrementToAmount(response.payout);
                    Log.instance.Channel(LogChannel, "SlotsWinningsAmountChangedListener.UpdatePayout: incrementing to {0}, index {1} ({2})",
                        response.payout, payoutIndex, machineType);
                }
                else 
			    {
			        IncrementByAmount(response.payoutEntries[payoutIndex].payoutAmount);
			        Log.instance.Channel(LogChannel, "SlotsWinningsAmountChangedListener.UpdatePayout: incrementing to {0}, index {1}",
			            response.payoutEntries[payoutIndex].payoutAmount, payoutIndex);
			    }
            }
        }
	}
}
