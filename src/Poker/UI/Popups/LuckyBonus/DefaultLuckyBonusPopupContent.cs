/*
 * Fills the default lucky bonus popup content. It exposes three of its labels through read-only
 * properties, sets the user's gold and a ready banner on initialisation, and swaps the banner text
 * when gold mode is toggled.
 */
#region Using Directives

using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
#endregion

namespace Wellezo.Poker.UI.Popups.LuckyBonus
{
    public class DefaultLuckyBonusPopupContent : Behavior, ILuckyBonusPopupContent
    {
        [RequireField]
        [SerializeField] private UILabel internalBannerLabel;
        [RequireField]
        [SerializeField] private UILabel internalGoldLabel;
        [RequireField]
        [SerializeField] private UILabel internalPayoutAmountLabel;
        [RequireField]
        [SerializeField] private UIImageButton internalBuyMoreButton;

        #region Properties

        /// <summary>
        /// The properties expose the serialized labels directly, so callers can change their text.
        /// </summary>
        public UILabel bannerLabel
        {
            get
            {
                return internalBannerLabel;
            }
        }

        public UILabel goldLabel
        {
            get
            {
                return internalGoldLabel;
            }
        }

        public UILabel payoutAmountLabel
        {
            get
            {
                return internalPayoutAmountLabel;
            }
        }

        #endregion

        /// <summary>
        /// Returns false and writes nothing if the app user or its data is missing. Otherwise it
        /// writes the gold count from the poker user data and the ready banner.
        /// </summary>
        public bool InitializeContent()
        {
            if (CasinoApp.instance.user == null || CasinoApp.instance.user.userData == null)
            {
                Singleton<Log>.instance.Error("DefaultLuckyBonusPopupContent.InitializeContent - App user or App user data was null.");
                return false;
            }

            Wellezo.Poker.Auth.PokerUserData userData = CasinoApp.instance.user.userData as Wellezo.Poker.Auth.PokerUserData;
            internalGoldLabel.text = userData.gold.ToString();

            internalBannerLabel.text = ExtensionMethods.ZLocalize("slots.free_spin.ready");
            return true;
        }

        public void OnPopupDisplayed()
        {
            // Do nothing.
        }

        /// <summary>
        /// Always resets the banner to the ready text first, so turning gold mode off restores it
        /// after a gold banner.
        /// </summary>
        public void SetGoldModeLabels(bool isGold)
        {
            internalBannerLabel.text = ExtensionMethods.ZLocalize("slots.free_spin.ready");

            if (isGold)
            {
                internalBannerLabel.text = ExtensionMethods.ZLocalize("slots.win.450");
            }
        }
    }
}
