/*
 * Popup content contract: initialize with a bool result, react when the popup is displayed, switch
 * gold-mode labels, and expose three labels.
 */
namespace Wellezo.Poker.UI.Popups.LuckyBonus
{
	public interface ILuckyBonusPopupContent 
	{
		bool InitializeContent();

		void OnPopupDisplayed();

		void SetGoldModeLabels (bool isGold);

		UILabel bannerLabel { get; }
		UILabel goldLabel { get; }
		UILabel payoutAmountLabel { get; }
	}
}
