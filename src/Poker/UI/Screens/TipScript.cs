/*
 * Animates a dealer tip for one seat. When the table state machine reports PokerOnDealerTipped for
 * the seat this listener was given, it writes the formatted tip amount to the label and tweens
 * this object toward the dealer's position. iTween calls OnTipAnimStart when the move begins,
 * which snaps the object to its local origin and shows the tip visuals. When the move ends, iTween
 * calls ResetTipAnimation, which hides the visuals and returns the object to its origin. The event
 * subscription runs from Start to OnDestroy.
 */
namespace Wellezo.Poker.UI.Screens
{
	using UnityEngine;
	using Wellezo.Casino;
	using Wellezo.Casino.StateMachine;
	using Wellezo.Casino.Unity;
	using Wellezo.Casino.Utility;
	using System.Collections;
	using Wellezo.Poker.Table;

	/// <summary>
	/// Class to handle tip animation that occurs when player tips dealer
	/// </summary>
	public class TipScript : SeatNumberListener, IEventListener
	{
		[SerializeField]
		[RequireField]
		private GameObject tipBackground;

		[SerializeField]
		[RequireField]
		private GameObject tipIcon;

		[SerializeField]
		[RequireField]
		private UILabel tipLabel;

		/// <summary>
		/// Stays -1 until SetSeatNumber is called, and OnGameEvent drops a receiving seat of -1, so
		/// no tip plays before a seat is assigned.
		/// </summary>
		private int seatNumber = -1;
		/// <summary>
		/// Vector3.zero marks the position as not yet looked up. If the dealer really sits at the
		/// origin, the lookup repeats on every tip.
		/// </summary>
		private Vector3 dealerPosition = Vector3.zero;

		/// <summary>
		/// Start event
		/// </summary>
		public void Start()
		{
			// Hides the tip visuals before any tip arrives.
			ResetTipAnimation();
			PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (tableFeature != null && tableFeature.tableStateMachine != null)
			{
				tableFeature.tableStateMachine.SubscribeToAllEvents(this);
			}
			else
			{
				Singleton<Log>.instance.Error("TipScript encountered invalid table feature instance, could not subscribe to game events");
			}
		}

		public void OnDestroy()
		{
			PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
			if (tableFeature != null && tableFeature.tableStateMachine != null)
			{
				tableFeature.tableStateMachine.UnsubscribeFromAllEvents(this);
			}
		}

		public override void SetSeatNumber(int seatNumber)
		{
			this.seatNumber = seatNumber;
		}

		public void OnGameEvent(string eventName, Wellezo.Casino.Utility.CheckableDictionary data)
		{
			if (eventName.Equals("PokerOnDealerTipped"))
			{
				int receivingSeat = data.GetInt("SeatNumber", -1);

				//Only move the tip if it's heading to this seat
				if (receivingSeat == -1 || receivingSeat != seatNumber)
				{
					return;
				}

				// TipAmount is read strictly, whereas SeatNumber falls back to -1 when it is
				// missing.
				tipLabel.text = StringFormatUtility.FormatLongForShortCurrency(data.GetLongStrict("TipAmount"), false);
				MoveTipToDealer();
			}
		}

		private void MoveTipToDealer()
		{
			//Make sure we only grab the dealer once since it does not move location
			if (Vector3.zero == dealerPosition)
			{
				dealerPosition = DealerScript.FindDealerPosition();
			}

			Hashtable iTweenParams = new Hashtable();
			iTweenParams.Add("position", dealerPosition);
			// The move lasts 1.3 seconds with linear easing and no looping.
			iTweenParams.Add("time", 1.3f);
			iTweenParams.Add("delay", 0);
			iTweenParams.Add("easetype", iTween.EaseType.linear);
			iTweenParams.Add("looptype", iTween.LoopType.none);
			// iTween invokes these callbacks by method name on this object, so renaming
			// OnTipAnimStart or ResetTipAnimation breaks the animation without any compile error.
			iTweenParams.Add("oncomplete", "ResetTipAnimation");
			iTweenParams.Add("onstart", "OnTipAnimStart");
			iTween.MoveTo(this.gameObject, iTweenParams);
		}

		public void OnTipAnimStart()
		{
			gameObject.transform.localPosition = Vector3.zero;

			// The visuals stay hidden until the move starts, and ResetTipAnimation hides them
			// again once it completes.
			CasinoUtility.SetActiveRecursively(tipLabel.gameObject, true);
			CasinoUtility.SetActiveRecursively(tipBackground, true); 
			CasinoUtility.SetActiveRecursively(tipIcon, true); 
		}

		public void ResetTipAnimation()
		{
			CasinoUtility.SetActiveRecursively(tipBackground, false);  
			CasinoUtility.SetActiveRecursively(tipIcon, false);  
			CasinoUtility.SetActiveRecursively(tipLabel.gameObject, false);
			gameObject.transform.localPosition = Vector3.zero;
		}
	}
}
