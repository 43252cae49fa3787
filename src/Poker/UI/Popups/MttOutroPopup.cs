/*
 * Adds nothing to ZTrackMessagingPopup; all behavior comes from the base class.
 */
namespace Wellezo.Poker.UI.Popups
{
	using Wellezo.Casino.Tracking.ZTrack;
	using Wellezo.Poker.UI.Messaging;

	public class MttOutroPopup : ZTrackMessagingPopup
	{
	}
}
