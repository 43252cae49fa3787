/*
 * Popup with left, right and cancel actions. Each click handler records which button was pressed,
 * raises the matching event, then dismisses. OnDismissed reports the recorded index and button
 * object, with -1 and null for cancel or when no button was pressed.
 */
using UnityEngine;
using Wellezo.Core.Util;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino.Unity.UI.Popups
{
	public class TwoButtonPopup : Popup 
	{
		#region Constants
		public const int LeftButtonClicked = 0;
		public const int RightButtonClicked = 1;
		#endregion

		#region Editor variables
		public GameObject leftButton;
		public GameObject rightButton;
		#endregion

		/// <summary>
		/// Raised when the left button is clicked.
		/// </summary>
		public event ButtonClicked leftButtonClicked;

		/// <summary>
		/// Raised when the right button is clicked.
		/// </summary>
		public event ButtonClicked rightButtonClicked;

		public event ButtonClicked cancelClicked;

		private GameObject button;

		/// <summary>
		/// Starts at -1, so a dismissal without any button click reports the same result as cancel.
		/// </summary>
		private int buttonIndex = -1;

		protected override PopupDisplayedEventArgs OnDisplayed() 
		{
			return PopupDisplayedEventArgs.EmptyInstance;
		}

		protected override PopupDismissedEventArgs OnDismissed() 
		{
			return new PopupDismissedEventArgs(buttonIndex, button) ;
		}

		public void OnLeftButtonClick() 
		{

			// Set before the event is raised, so the dismissal args already match this click.
			buttonIndex = LeftButtonClicked;
			button = this.leftButton;

			if(leftButtonClicked != null){
				leftButtonClicked();
			}
			
			Dismiss();
		}

		public void OnRightButtonClick() 
		{
			buttonIndex = RightButtonClicked;
			button = this.rightButton;
			if(rightButtonClicked != null){
				rightButtonClicked();
			}
			Dismiss();
		}

		public void OnCancelClick() {
			buttonIndex = -1;
			button = null;
			if(cancelClicked != null){
				cancelClicked();
			}
			Dismiss();
		}
	}
}
