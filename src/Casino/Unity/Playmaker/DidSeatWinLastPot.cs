/*
 * PlayMaker action that checks, on entering its state, whether the configured seat number is among
 * the table's seats that won the last pot. It can write the answer into a bool variable, and it
 * fires one of two events. The lookup goes through the loaded poker table feature. If that feature
 * or its table model is missing, an error is logged and the seat counts as having lost.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Wellezo.Casino;
using Wellezo.Poker.Table;

namespace Wellezo.Casino.Unity.Playmaker
{

	[ActionCategory("Poker")]
	[Tooltip("Sends Events based on whether or not a seat won the latest pot.")]
	public class DidSeatWinLastPot : FsmStateAction
	{

		[Tooltip("What Seat Number to check")]
		[UIHint(UIHint.FsmInt)]
		public FsmInt seatNumber;
		
		[Tooltip("Event to fire if the seat won the last pot")]
		public FsmEvent seatWonEvent;

		[Tooltip("Event to fire if the seat lost the last pot")]
		public FsmEvent seatLostEvent;

		[UIHint(UIHint.Variable)]
		[Tooltip("Variable to store the result")]
		[ActionSection("Store Result")]
		public FsmBool storeResult;

		public override void OnEnter()
		{
			bool didWinLastHand = DidWinLastHand();
			// storeResult is optional. When it is set, it is written before either event is sent,
			// so it already holds the answer when the event goes out.
			if(storeResult != null)
			{
				storeResult.Value = didWinLastHand;
			}

			if(didWinLastHand)
			{
				Fsm.Event(seatWonEvent);
			}
			else
			{
				Fsm.Event(seatLostEvent);
			}
		}
	
		private bool DidWinLastHand()
		{
			PokerTableFeature tableFeature = CasinoApp.instance.features.GetLoadedFeature<PokerTableFeature>("PokerTableFeature");
			if(tableFeature == null)
			{
				Log.instance.Error("DidSeatWinLastPot.DidWinLastHand encountered invalid table feature, defaulting to false");
				return false;
			}
			
			PokerTableModel tableModel = tableFeature.table;
			if(tableModel == null)
			{
				Log.instance.Error("DidSeatWinLastPot.DidWinLastHand encountered invalid table instance, defaulting to false");
				return false;
			}
	
			// A seat wins if its number appears anywhere in the winners list, so a pot shared by
			// several seats counts as a win for each. For example, winners {2, 5} with seatNumber
			// 5 returns true.
			foreach(int winningSeatNumber in tableModel.seatsWhoWonLastPot)
			{
				if(seatNumber.Value == winningSeatNumber)
				{
					return true;
				}
			}
	
			return false;
		}
	}
}
