using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;

namespace Wellezo.Poker.Features.HandClarity
{
    /// <summary>
    /// Switches of the hand-clarity presentation at the table: the newer opponent card reveal, gold
    /// borders on winning cards, the secondary winner banners and the detailed win banner. Each
    /// reads its lever on every call, so a lever refresh takes effect at the next hand.
    /// </summary>
    [CasinoFeature(HandClarityFeature.Name)]
    public class HandClarityFeature : InstantFeature
    {
        public const string Name = "HandClarityFeature";

        public const string NewOpponentRevealLever = "feature.UnifiedClient.HandClarityNewOpponentReveal";
        public const string GoldBordersLever = "feature.UnifiedClient.HandClarityGoldBorders";
        public const string GoldBordersOnSignificantCardsLever = "feature.UnifiedClient.HandClarityGoldBordersOnSignificantCards";
        public const string NewSecondaryBannersLever = "feature.UnifiedClient.HandClarityNewSecondaryBanners";
        public const string WinBannerLever = "feature.UnifiedClient.HandClarityWinBanner";
        public const string WinKickerBannerLever = "feature.UnifiedClient.HandClarityWinKickerBanner";

        public bool showNewOpponentReveal()
        {
            return CasinoApp.instance.levers.Get<bool>(NewOpponentRevealLever, false);
        }

        public bool showGoldBorders()
        {
            return CasinoApp.instance.levers.Get<bool>(GoldBordersLever, false);
        }

        /// <summary>
        /// Only meaningful with gold borders on: then just the cards that make the hand (and a
        /// deciding kicker) glow, not the whole five.
        /// </summary>
        public bool showGoldBordersOnSignificantCards()
        {
            return showGoldBorders() && CasinoApp.instance.levers.Get<bool>(GoldBordersOnSignificantCardsLever, false);
        }

        public bool showNewSecondaryBanners()
        {
            return CasinoApp.instance.levers.Get<bool>(NewSecondaryBannersLever, false);
        }

        public bool showWinBanner()
        {
            return CasinoApp.instance.levers.Get<bool>(WinBannerLever, false);
        }

        /// <summary>
        /// The detailed win banner names the kicker when a kicker decided the pot.
        /// </summary>
        public bool showWinKickerBanner()
        {
            return showWinBanner() && CasinoApp.instance.levers.Get<bool>(WinKickerBannerLever, false);
        }
    }
}
