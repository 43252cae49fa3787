/*
 * Shows winning pay lines one at a time for a PlayMaker state machine. DisplayWinningLines checks
 * whether the spin response has a payout entry at the given index and broadcasts the matching FSM
 * events. DisplayPayLine finds the generator's pay line whose nodes match that entry's symbol
 * positions, listens for its Stopped event and calls PayOut. When that line's animation stops,
 * OnPaylineStopped sends LineDisplayed to this object's FSM so it can move on. Entries that are
 * not line payouts send LineDisplayed at once.
 */
using System.Collections;

using System.Linq;

using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Slots.Common.Smartfox.Packets.Response;

using System.Collections.Generic;

namespace Wellezo.Poker.Slots.Common.UI
{
	[RequireComponent(typeof(PayLineGenerator))]
	[RequireComponent(typeof(PlayMakerFSM))]
	public class PayLineHandler : SlotsBehavior
	{
		private const string LogChannel = "SlotsDebug";
		
		public PlayMakerFSM fsm;

		public PayLineGenerator generator;

		public void DisplayWinningLines(int payLineIndex)
		{
			var response = stateMachine.slotMachineModel.spinResponse;
			// Without a spin response, neither FSM event is broadcast.
			if (response == null) { return; }

			Singleton<Log>.instance.Channel(LogChannel, "DisplayWinningLines: payoutEntries.Count > payLineIndex: {0} > {1}", response.payoutEntries.Count, payLineIndex);

			if (response.payoutEntries.Count > payLineIndex)
			{
				stateMachine.BroadcastFSMEvent("DisplayWinningPayLine");
			}
			// Broadcast whether or not a winning line was requested; when both events fire,
			// DisplayWinningPayLine goes first.
			stateMachine.BroadcastFSMEvent("WinAnimationsComplete");
		}

		public IEnumerator DisplayPayLine(int paylineIndex)
		{
			Singleton<Log>.instance.Channel(LogChannel, "PayLineHandler - About to display payline at index=" + paylineIndex);
			if (stateMachine.slotMachineModel.spinResponse.payoutEntries.Count > paylineIndex)
			{
				var payoutEntry = stateMachine.slotMachineModel.spinResponse.payoutEntries[paylineIndex];
				
				// Non-payout entries and non-line entries have nothing to draw, so the FSM is told
				// to move on immediately.
				if (payoutEntry.payoutType != "payout")
				{
					OnPaylineStopped(null);
					yield break;
				}

				var details = payoutEntry.matchDetails;
				
				if (details.matchType != "line")
				{
					OnPaylineStopped(null);
					yield break;
				}

				// If no line matches, or the index is past the last entry, no LineDisplayed event
				// is sent from here.
				var payLine = FindMatchingLine(details.symbols);
				Singleton<Log>.instance.Channel(LogChannel, "PayLineHandler - Finding matching payline at index=" + paylineIndex);
				if (payLine != null)
				{
					Singleton<Log>.instance.Channel(LogChannel, "PayLineHandler - Showing payline at index=" + paylineIndex);
					// Subscribed before PayOut so that a Stopped event raised during the payout is
					// still heard.
					payLine.Stopped += OnPaylineStopped;
					// PayOut only raises PayingOut when the line is active; the animation's Stop
					// later calls Hide, which raises Stopped.
					payLine.PayOut();
				}
			}
		}

		void OnPaylineStopped(PayLine payline)
		{
			// Null comes from the skip paths above, where there is no subscription to remove.
			if (payline != null)
			{
				payline.Stopped -= OnPaylineStopped;
			}
			fsm.Fsm.Event("LineDisplayed");
		}

		public int IncrementValue(int value)
		{
			// Returns the argument plus one; the caller's variable is unchanged because the int is
			// passed by value.
			return ++value;
		}

		PayLine FindMatchingLine(List<SlotsSpinPayoutEntryMatchSymbol> symbols)
		{
			// Returns the first matching line in the generator's build order.
			foreach (var payLine in generator.payLines)
			{
				Singleton<Log>.instance.Channel(LogChannel, "PayLineHandler - Checking payline");
				if (IsMatch(symbols, payLine))
				{
					return payLine;
				}
			}

			return null;
		}

		bool IsMatch(List<SlotsSpinPayoutEntryMatchSymbol> symbols, PayLine payLine)
		{
			var nodes = payLine.nodes;
			Singleton<Log>.instance.Channel(LogChannel, "PayLineHandler - Is payline match? Nodes: " + nodes.Count + " Symbols: " + symbols.Count);
			// The lengths must agree before the position-by-position comparison.
			if (nodes.Count != symbols.Count)
			{
				return false;
			}

			for (int i = 0, ilen = symbols.Count; i < ilen; i++)
			{
				Singleton<Log>.instance.Channel(LogChannel, "PayLineHandler - Checking symbol " + i + ", reel_id=" + symbols[i].reelId + " column=" + nodes[i].column);
				Singleton<Log>.instance.Channel(LogChannel, "PayLineHandler - Checking symbol " + i + ", position=" + symbols[i].positionInReel + " row=" + nodes[i].row);
				// reelId is compared with the node's column and positionInReel with its row, in
				// order. For example, symbols (0,1),(1,1),(2,1) match only nodes at columns 0, 1
				// and 2, all in row 1.
				if (symbols[i].reelId == nodes[i].column && symbols[i].positionInReel == nodes[i].row)
				{ continue; }
				return false;
			}

			Singleton<Log>.instance.Channel(LogChannel, string.Format("WINNING LINE: {0}", string.Join(", ", symbols.Select(x => string.Format("({0},{1})", x.reelId, x.positionInReel)).ToArray())));

			return true;
		}
	}
}
