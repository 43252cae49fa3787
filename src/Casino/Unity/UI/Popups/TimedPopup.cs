/*
 * Popup that closes itself after displayDuration seconds: OnDisplayed records the deadline and
 * Update dismisses once Time.time passes it.
 */
using UnityEngine;
using Wellezo.Core.Util;
using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Casino.Unity.UI.Popups
{
	public class TimedPopup : Popup 
	{
		private bool beenDisplayed;
		private float endTime;

		public float displayDuration { get; set; }

		public override void Start() 
		{
			base.Start();

			Singleton<PopupManager>.instance.DisplayNextPopup();
		}

		private void Update()
		{
			// Nothing is dismissed before OnDisplayed runs, because endTime only holds a deadline
			// once beenDisplayed is set.
			if (beenDisplayed && Time.time > endTime)
			{
				Dismiss();
			}
		}

		protected override PopupDisplayedEventArgs OnDisplayed() 
		{
			beenDisplayed = true;
			endTime = Time.time + displayDuration;
			return PopupDisplayedEventArgs.EmptyInstance;
		}

		protected override PopupDismissedEventArgs OnDismissed() 
		{
			return PopupDismissedEventArgs.EmptyInstance;
		}
	}
}
