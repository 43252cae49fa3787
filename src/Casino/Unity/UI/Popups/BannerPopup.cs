/*
 * Popup that records which control closed it. The dismiss button sets buttonClicked to 1 and
 * reports it in the dismissed event args; otherwise the default of 0, BackgroundClicked, is
 * reported.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.Popups
{
	public class BannerPopup : Popup
	{
		public delegate void BackgroundPressedHandler( BannerPopup popup );
		
		public event BackgroundPressedHandler backgroundPressed;
		
		public int buttonClicked = 0;
		
		public const int BackgroundClicked = 0;
		public const int ButtonClickedConstant = 1;
		
		public override void Start()
		{
			base.Start();
			
			// Subscribes the two empty handlers to the popup's own events.
			this.displayed += this.PopupDisplayed;
			this.dismissed += this.PopupDismissed;
		}
		
		protected override PopupDisplayedEventArgs OnDisplayed()
		{
			return PopupDisplayedEventArgs.EmptyInstance;
		}
		
		protected override PopupDismissedEventArgs OnDismissed()
		{
			return new PopupDismissedEventArgs(this.buttonClicked);
		}
		
		public void PopupDisplayed(Popup sender, PopupDisplayedEventArgs e)
		{
		}
		
		public void PopupDismissed(Popup sender, PopupDismissedEventArgs e)
		{
		}
		
		public virtual void DismissButtonClicked()
		{
			this.buttonClicked = ButtonClickedConstant;
			Dismiss();
		}
		
		/// <summary>
		/// Only raises backgroundPressed to listeners; it neither dismisses the popup nor changes
		/// buttonClicked.
		/// </summary>
		public void BackgroundPressed()
		{
			if ( this.backgroundPressed != null )
			{
				this.backgroundPressed( this );
			}
		}
	}
}
