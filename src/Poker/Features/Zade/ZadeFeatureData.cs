using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Zade
{
    /// <summary>
    /// Parses the ad-manager and watch-to-earn levers. Missing boolean levers come out false, so
    /// the feature they gate stays off.
    /// </summary>
    public class ZadeFeatureData
    {
        public ZadeFeatureData(CheckableDictionary data)
        {
            // On null data every field keeps its initializer. W2E chips per view therefore stays
            // 0, not DefaultChipsPerView. The 15000 default applies only when data exists but
            // lacks the key.
            if (data == null)
            {
                Casino.Log.instance.Warning("Zade levers data is null");
                return;
            }
            zadeLever = data.GetBool(ZadeLeverKey, false);
            moreGamesLever = data.GetBool(MoreGamesLeverKey, false);
            interstitalAdLever = data.GetBool(InterstitialAdLeverKey, false);
            prestitialAdLever = data.GetBool(PrestitialAdLeverKey, false);
            isRewardedAdEnabled = data.GetBool(IsRewardedAdEnabled, false);
            shouldPrecacheMoreGamesList = data.GetBool(ShouldPrecacheMoreGamesListKey, false);
            shouldPrecachePrestitial = data.GetBool(ShouldPrecachePrestitialKey, false);
            shouldPrecacheInterstitial = data.GetBool(ShouldPrecacheInterstitialKey, false);
            shouldPrecacheW2e = data.GetBool(ShouldPrecacheW2EKey, false);
            wifiOnlyLever = data.GetBool(WifiOnlyLeverKey, false);
            shouldUseZapStaging = data.GetBool(ShouldUseZapStagingKey, false);
            zadeMoreGamesListAdSlot = data.GetString(MoreGamesListAdSlotKey,string.Empty);
            zadeInterstitialAdSlot = data.GetString(ZadeInterstitialAdSlotKey,string.Empty);
            zadePrestitialAdSlot = data.GetString (ZadePrestitialAdSlotKey, string.Empty);
            zadeRewardedAdSlot = data.GetString(ZadeRewardedAdSlotKey,string.Empty);
            // When a key is missing, the values fall back to 15000 chips per view, 0 remaining
            // views and a timeout of 10.
            w2EChipsPerView = data.GetInt (W2EChipsPerViewKey, DefaultChipsPerView);
            w2ERemainingViews = data.GetInt (W2ERemainingViewsKey, DefaultRemainingViews);
            w2eTimeout = data.GetInt (W2ETimeoutKey, DefaultTimeout);
            shouldShowW2eBuyPagePlacement = data.GetBool (W2EBuyPagePlacementKey, false);
            shouldShowW2eLobbyCallout = data.GetBool(W2ELobbyCalloutKey,false);
            shouldShowW2eLobbyButton = data.GetBool (W2EBuyLobbyButtonKey, false);
            mglImageUrl = data.GetString (MglButtonImageUrlKey, string.Empty);
            shouldShowMglBadge = data.GetBool (ShouldShowMglBadgeKey, false); 
            mglBadgeText = data.GetString (MglBadgeTextKey, string.Empty);
        }
        
        //Levers
        private const string ZadeLeverKey = "zade";
        private const string MoreGamesLeverKey = "zade_moreGames";
        private const string InterstitialAdLeverKey = "zade_interstitialAd";
        private const string PrestitialAdLeverKey = "zade_prestitialAd";
        private const string IsRewardedAdEnabled = "zade_w2e_enabled";
        private const string WifiOnlyLeverKey = "zade_wifiOnly";
        private const string ShouldUseZapStagingKey = "zade_useZapStaging";
        private const string ShouldPrecacheMoreGamesListKey = "zade_shouldPrecacheMoreGames";
        private const string ShouldPrecachePrestitialKey = "zade_shouldPrecachePrestitial";
        private const string ShouldPrecacheInterstitialKey = "zade_shouldPrecacheInterstitial";
        private const string ShouldPrecacheW2EKey = "zade_shouldPrecacheW2e";
        private const string MglButtonImageUrlKey = "zade_MGLImageUrl";
        /// <summary>
        /// This key is public, unlike most keys here, so renaming its string also changes every
        /// reader that uses the constant.
        /// </summary>
        public const string ShouldShowMglBadgeKey = "zade_shouldShowMglBadge";
        private const string MglBadgeTextKey = "zade_MGLBadgeText";

        //Ad slots
        private const string MoreGamesListAdSlotKey = "moreGamesListAdSlot";
        private const string ZadeInterstitialAdSlotKey = "interstitialAdSlot";
        private const string ZadePrestitialAdSlotKey = "prestitialAdSlot";
        private const string ZadeRewardedAdSlotKey = "w2eAdSlot";

        //W2E keys
        private const string W2EChipsPerViewKey = "zade_w2e_chipsPerView";
        /// <summary>
        /// Public, together with DefaultRemainingViews, so the remaining-views lever can be read
        /// with the same key and default outside this class.
        /// </summary>
        public const string W2ERemainingViewsKey = "zade_w2e_remainingViews";
        private const string W2ETimeoutKey = "zade_w2e_timeOut";
        private const string W2EBuyPagePlacementKey = "zade_w2e_bp";
        private const string W2ELobbyCalloutKey = "zade_w2e_lc";
        private const string W2EBuyLobbyButtonKey = "zade_w2e_lb";

        //W2E defaults
        private const int DefaultChipsPerView = 15000;
        public const int DefaultRemainingViews = 0;
        private const int DefaultTimeout = 10;

        //Levers values
        public bool zadeLever = false;
        public bool moreGamesLever = false;
        public bool interstitalAdLever = false;
        public bool prestitialAdLever = false;
        public bool isRewardedAdEnabled = false;
        public bool wifiOnlyLever = false;
        public bool shouldUseZapStaging = false;

        //Caching strategy related levers
        public bool shouldPrecacheMoreGamesList = false;
        public bool shouldPrecachePrestitial = false;
        public bool shouldPrecacheInterstitial = false;
        public bool shouldPrecacheW2e = false;

        //Ad slots values
        public string zadeMoreGamesListAdSlot = string.Empty;
        public string zadeInterstitialAdSlot = string.Empty;
        public string zadePrestitialAdSlot = string.Empty;
        public string zadeRewardedAdSlot = string.Empty;

        //W2E varuables and values
        public int w2EChipsPerView = 0;
        public int w2ERemainingViews = 0;
        public int w2eTimeout = 0;

        //Show W2E buypage placement
        public bool shouldShowW2eBuyPagePlacement = false;
        public bool shouldShowW2eLobbyCallout = false;
        public bool shouldShowW2eLobbyButton = false;

        //MGLI variables and values
        public string mglImageUrl = string.Empty;
        public bool shouldShowMglBadge = false;
        public string mglBadgeText = string.Empty;
    }
}
