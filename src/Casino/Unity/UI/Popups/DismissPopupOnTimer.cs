/*
 * Dismisses a popup once a display duration has passed since Start.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.Popups
{
	public class DismissPopupOnTimer : Behavior
	{
		public Popup popupToDismissOnTimer;

		public float displayDuration = 5f;

		private float endTime;

		public void Start()
		{
			AssertTrue(popupToDismissOnTimer != null, "this.popupToDismissOnTimer was null", "popup");
			// For example, starting at time 10 with 5 seconds, DismissOnTimer is called on each
			// frame after time 15 while the reference is not null.
			endTime = Time.time + displayDuration;
		}

		private void Update()
		{
			if (Time.time > endTime && popupToDismissOnTimer != null)
			{
				popupToDismissOnTimer.DismissOnTimer();
			}
		}
	}
}
