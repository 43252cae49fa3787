using UnityEngine;
using HutongGames.PlayMaker;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Poker;
using Wellezo.Poker.UI.Disconnect;
using Wellezo.Poker.UI.Screens;
using Wellezo.Poker.Table;
using Wellezo.Poker.Table.State;

namespace Wellezo.Poker.Unity.Table.PlayerChiclet
{
	/// <summary>
	/// Moves the seat's info button to the outer side of the chiclet, based on where the seat sits
	/// relative to the user's seat.
	/// </summary>
	public class PlayerChicletUnreachableProtect : SeatNumberListener
	{
		[SerializeField] PlayMakerFSM fsm;
		[SerializeField] GameObject infoButton;
		[SerializeField] float infoButtonOffsetX;
		private Vector3 originalInfoButtonLocalPosition;
		private int uiSeatNumber = -1;
		
		private void Awake()
		{
			// Keep track of the original position of the seatInfoButton so we can move
			// and it relative to the original position.
			Behavior.AssertTrue(fsm != null, "PlayerChicletUnreachableProtect=\"{0}\" lacks required inspector set fsm", gameObject.name);
			Behavior.AssertTrue(infoButton != null, "PlayerChicletUnreachableProtect=\"{0}\" lacks required inspector set info button", gameObject.name);
			// Only x is replaced later; y and z always come from this captured position.
			originalInfoButtonLocalPosition = infoButton.transform.localPosition;
		}
		
		/// <summary>
		/// Outside Challenge tables both this component and its FSM are switched off and no seat
		/// events are subscribed.
		/// </summary>
		private void Start()
		{
			PokerTableFeature tableFeature = PokerApp.instance.features.GetLoadedFeature<PokerTableFeature>("PokerTableFeature");
			Behavior.AssertTrue (null != tableFeature, "Start, tableFeature is null", "PlayerChicletUnreachableProtect");

			// Listen for when the user sits down so we can update the placement of the info icon.
			if (tableFeature.table.config.gameType != TableConfiguration.GameType.Challenge)
			{
				// we shouldn't be setup if we're not being played in the challenge mode. (meaning this shouldn't actually ever happen!)
				this.enabled = false;
				fsm.enabled = false;
				return;
			}

			TableState.UserSeatChanged += this.OnUserSeatChanged;
		}

		/// <summary>
		/// Unsubscribing from the static event is needed, or the destroyed object would keep
		/// receiving seat changes.
		/// </summary>
		private void OnDestroy()
		{
			TableState.UserSeatChanged -= this.OnUserSeatChanged;
		}
		
		public void OnInfoButtonPressed()
		{
			UnreachableProtectInfoPopupController.ShowPopup();
		}

		private void OnUserSeatChanged(int userBackendSeatNumber)
		{
			InitializeInfoButtonPosition(userBackendSeatNumber);
		}
		
		/// <summary>
		/// Called with the UI seat index; it both places the button and copies the seat number into
		/// the FSM's "SeatNumber" variable.
		/// </summary>
		public override void SetSeatNumber(int uiSeatNumber)
		{
			this.uiSeatNumber = uiSeatNumber;
			
			// Initialze the position of the info button.
			PokerTableFeature tableFeature = PokerApp.instance.features.GetLoadedFeature<PokerTableFeature>("PokerTableFeature");
			Behavior.AssertTrue (null != tableFeature, "SetSeatNumber, tableFeature is null", "PlayerChicletUnreachableProtect");
			
			InitializeInfoButtonPosition(tableFeature.table.userSeat);

			// Ensure the seat number on this fsm is set to this object's seat number.
			FsmInt seatNumber = fsm.FsmVariables.FindFsmInt("SeatNumber");
			if(seatNumber != null)
			{
				seatNumber.Value = this.uiSeatNumber;
			}
			else
			{
				Singleton<Log>.instance.Error("PlayerChicletUnreachableProtect=\"{0}\" is missing required FSM variable=\"{1}\"", gameObject.name, "SeatNumber");
			}
		}
		
		/// <summary>
		/// Converts this UI seat into a seat relative to the user, then mirrors the offset for
		/// seats on the left side.
		/// </summary>
		private void InitializeInfoButtonPosition(int userBackendSeatNumber)
		{
			PokerTableFeature tableFeature = PokerApp.instance.features.GetLoadedFeature<PokerTableFeature>("PokerTableFeature");
			Behavior.AssertTrue (null != tableFeature, "InitializeInfoButtonPosition, tableFeature is null", "PlayerChicletUnreachableProtect");
			int numSeats = tableFeature.GetNumberOfSeats();
			Behavior.AssertTrue (0 != numSeats, "InitializeInfoButtonPosition, numSeats == 0", "PlayerChicletUnreachableProtect");

			// If we don't have a valid seat for the user just use backend seat number 0.
			userBackendSeatNumber = (userBackendSeatNumber == -1) ? 0 : userBackendSeatNumber;

			// Adjust the uiSeatNumber for this object relative to the user's seat number.
			// We need to figure out where this seat number is in relationship to the user's seat.
			int mySeatNumberBasedOnUser = (uiSeatNumber - userBackendSeatNumber) % numSeats;
			// C# % keeps the sign of the dividend, so a negative result is wrapped into
			// 0..numSeats-1; e.g. (1 - 4) % 6 = -3, then -3 + 6 = 3.
			if(mySeatNumberBasedOnUser < 0)
				mySeatNumberBasedOnUser += numSeats;

			// Move the offset value to the right or left depending on if the player chiclet
			// is on the left or right side of the table.
			float offsetX =  infoButtonOffsetX;
			if (tableFeature.IsSeatOnLeftSideOfTable(mySeatNumberBasedOnUser) == true)
				offsetX *= -1.0f;

			infoButton.transform.localPosition = new Vector3(offsetX, originalInfoButtonLocalPosition.y, originalInfoButtonLocalPosition.z);
		}
	}
}
