/*
 * Registers a router destination for sending chip gifts while this object is alive. A press
 * reports a click and routes to that destination, whose handler opens the send-chip-gifts popup.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Poker.UI.Screens
{
	public class SendChipGiftsButton : Behavior
	{
		public string sendChipGiftsDestination = "SendChipGifts";

		private const string sendChipGiftsPopupName = "SendChipGiftsPopup";

		public void Start()
		{
			Wellezo.Casino.Singleton<PokerRouter>.instance.AddDestination(sendChipGiftsDestination, ShowBuyPagePopup);
		}

		public void OnDestroy()
		{
			Wellezo.Casino.Singleton<PokerRouter>.instance.RemoveDestination(sendChipGiftsDestination);
		}

		public void OnPress(bool isDown)
		{
			if (this.PressInsideSelf(isDown))
			{
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter(
					"social",
					null,
					"gift_chips",
					"select_friends",
					"lobby",
					null,
					"click",
					null,
					null
				);
				// The press goes through the router rather than opening the popup directly, so any
				// other request for this destination reaches the same popup through
				// ShowBuyPagePopup.
				Singleton<PokerRouter>.instance.RequestDestination(sendChipGiftsDestination, null);
			}
		}

		public void ShowBuyPagePopup(string destination, object data)
		{
			Singleton<PopupFactory>.instance.CreatePopup(sendChipGiftsPopupName, null, false);
		}
	}
}
