/*
 * Reports a FAQ-tab view through the hub's shared tracking helper each time this component is
 * enabled.
 */
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Unity.Loyalty.VipHub
{
	public class LoyaltyFaqTab : Behavior
	{
		private void OnEnable()
		{
			LoyaltyHubPopup.TrackPopupAction(LoyaltyHubPopup.Tabs.faq.ToString(),
											 ZTrackConst.Genus.view.ToString());
		}
	}
}
