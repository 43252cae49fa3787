/*
 * Adds a press listener to the optional watch button once initialization finishes and removes it
 * on dismiss. A press resets the base popup's view count.
 */
using UnityEngine;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Unity.CustomSale;
using Wellezo.Poker.UI.Messaging;

namespace Wellezo.Casino.Unity.UI.Popups
{
	public class WatchToEarnMessagingPopup : BaseMessagingPopup
	{
		public GameObject watchButton;

		protected override void OnInitializeFinished(CheckableDictionary data)
		{
           
            if(watchButton != null)
            {
				UIEventListener.Get(watchButton).onPress += this.OnWatchClicked;
			}
		}

		protected override void OnDismissAction(GameObject button)
		{
            if(watchButton != null)
            {
				UIEventListener.Get(watchButton).onPress -= this.OnWatchClicked;
			}
		}

		/// <summary>
		/// NGUI calls onPress with isDown true on press and false on release, so one tap resets the
		/// count twice.
		/// </summary>
		private void OnWatchClicked(GameObject button, bool isDown)
		{
			ResetViewCount();
		}
	}
}
