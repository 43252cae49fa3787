/*
 * Reads settings for the Zade ad feature from a CheckableDictionary into public fields. These
 * cover on/off levers, precache flags, ad slot names, watch-to-earn (W2E) amounts and texts, and
 * delays and cooldowns. Each value is fetched by its string key, with a fallback for a missing key
 * given beside it. When the dictionary is null, the constructor only logs a warning, so every
 * field keeps its own initializer. Several initializers differ from the lookup fallbacks, so a
 * null dictionary and a missing key can give different values for the same setting. Other code can
 * read the public key and default constants.
 */
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Zade
{
    public class ZadeFeatureData
    {
        /// <summary>
        /// Each Get call passes its key and, as the second argument, the value used when that key
        /// is absent. No dictionary value is checked or clamped here.
        /// </summary>
        public ZadeFeatureData(CheckableDictionary data)
        {
            // On this early return the W2E counts keep their 0 initializers. So w2EChipsPerView is
            // 0 here, while a present dictionary that lacks the key gives 15000, and w2eTimeout is
            // 0 here rather than 10.
            if (data == null)
            {
                Casino.Log.instance.Warning("Zade levers data is null");
                return;
            }
            zadeLever = data.GetBool(ZadeLeverKey, false);
            moreGamesLever = data.GetBool(MoreGamesLeverKey, false);
            interstitalAdLever = data.GetBool(InterstitialAdLeverKey, false);
            prestitialAdLever = data.GetBool(PrestitialAdLeverKey, false);
            // IsRewardedAdEnabled is a key constant, despite having no Key suffix like the other
            // constants.
            isRewardedAdEnabled = data.GetBool(IsRewardedAdEnabled, false);
            shouldPrecacheMoreGamesList = data.GetBool(ShouldPrecacheMoreGamesListKey, false);
            shouldPrecachePrestitial = data.GetBool(ShouldPrecachePrestitialKey, false);
            shouldPrecacheInterstitial = data.GetBool(ShouldPrecacheInterstitialKey, false);
            shouldPrecacheW2e = data.GetBool(ShouldPrecacheW2EKey, false);
            wifiOnlyLever = data.GetBool(WifiOnlyLeverKey, false);
            shouldUseZapStaging = data.GetBool(ShouldUseZapStagingKey, false);
            // The four ad slot keys have no "zade_" prefix, unlike every other key in this class.
            // A missing slot key gives an empty string.
            zadeMoreGamesListAdSlot = data.GetString(MoreGamesListAdSlotKey,string.Empty);
            zadeInterstitialAdSlot = data.GetString(ZadeInterstitialAdSlotKey,string.Empty);
            zadePrestitialAdSlot = data.GetString (ZadePrestitialAdSlotKey, string.Empty);
            zadeRewardedAdSlot = data.GetString(ZadeRewardedAdSlotKey,string.Empty);
            // These three int lookups fall back to DefaultChipsPerView (15000),
            // DefaultRemainingViews (0) and DefaultTimeout (10).
            w2EChipsPerView = data.GetInt (W2EChipsPerViewKey, DefaultChipsPerView);
            w2ERemainingViews = data.GetInt (W2ERemainingViewsKey, DefaultRemainingViews);
            w2eTimeout = data.GetInt (W2ETimeoutKey, DefaultTimeout);
            shouldShowW2eBuyPagePlacement = data.GetBool (W2EBuyPagePlacementKey, false);
            shouldShowW2eLobbyCallout = data.GetBool(W2ELobbyCalloutKey,false);
            shouldShowW2eLobbyButton = data.GetBool (W2EBuyLobbyButtonKey, false);
            mglImageUrl = data.GetString (MglButtonImageUrlKey, string.Empty);
            shouldShowMglBadge = data.GetBool (ShouldShowMglBadgeKey, false); 
            mglBadgeText = data.GetString (MglBadgeTextKey, string.Empty);
            doesUserHaveVariableRewards = data.GetBool(W2EVariableRewardsKey, false);
            w2eBuyPageRewardText = data.GetString(W2EBuyPageRewardTextKey, string.Empty);
            noneAvailableBodyText = data.GetString(W2ENoneAvailableTextKey, string.Empty);
            firstViewBodyText = data.GetString(W2EFirstViewTextKey, string.Empty);
            secondViewBodyText = data.GetString(W2ESecondViewTextKey, string.Empty);
            // The update delay is read as a long in milliseconds. The remaining cooldowns and
            // windows are longs in seconds.
            w2eUpdateDelayMs = data.GetLong(W2EUpdateDelayMsKey, DefaultUpdateDelayMs);
            w2eConsecutiveErrorCap = data.GetInt(W2EConsecutiveErrorCapKey, DefaultConsecutiveErrorCap);
            cooldownLogWindowSeconds = data.GetLong(W2ECooldownLogWindowKey, DefaultCooldownLogWindowSeconds);
            // The fallback here is -1, and the field initializer is also -1. As a result, a null
            // dictionary and a missing key give the same value.
            postLuckyBonusCooldown = data.GetLong(W2EPostLuckyBonusCooldownKey, DefaultPostLuckyBonusCooldown);
            // The preload and error cooldown reset deltas fall back to 0, which matches their
            // initializers. The preload cooldown itself also falls back to 0.
            w2ePreloadCooldownSeconds = data.GetLong(W2EPreloadCooldownKey, 0);
            preloadCooldownResetDelta = data.GetLong(W2EPreloadCooldownResetKey, 0);
            // The error cooldown falls back to 60 seconds, the same as its initializer.
            w2eErrorCooldownSeconds = data.GetLong(W2EErrorCooldownKey, DefaultErrorCooldownSeconds);
            errorCooldownResetDelta = data.GetLong(W2EErrorCooldownResetKey, 0);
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
        /// This key is public, unlike most of the lever keys, so code outside this class can use
        /// the same key string.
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
        /// The key and DefaultRemainingViews are both public, so other code can read or default the
        /// remaining view count with the same constants.
        /// </summary>
        public const string W2ERemainingViewsKey = "zade_w2e_remainingViews";
        private const string W2ETimeoutKey = "zade_w2e_timeOut";
        private const string W2EBuyPagePlacementKey = "zade_w2e_bp";
        private const string W2ELobbyCalloutKey = "zade_w2e_lc";
        private const string W2EBuyLobbyButtonKey = "zade_w2e_lb";
        private const string W2EVariableRewardsKey = "zade_w2e_variableRewards";
        private const string W2EBuyPageRewardTextKey = "zade_w2e_bpRewardText";
        private const string W2ENoneAvailableTextKey = "zade_w2e_noneAvailableText";
        private const string W2EFirstViewTextKey = "zade_w2e_firstViewText";
        private const string W2ESecondViewTextKey = "zade_w2e_secondViewText";
        private const string W2EUpdateDelayMsKey = "zade_w2e_updateDelayMs";
        private const string W2EConsecutiveErrorCapKey = "zade_w2e_errorCap";
        private const string W2ECooldownLogWindowKey = "zade_w2e_cooldownLogWindow";
        private const string W2EPostLuckyBonusCooldownKey = "zade_w2e_postLuckyBonusCooldown";
        private const string W2EPreloadCooldownKey = "zade_w2e_preloadCooldown";
        private const string W2EPreloadCooldownResetKey = "zade_w2e_preloadCooldownReset";
        private const string W2EErrorCooldownKey = "zade_w2e_errorCooldown";
        private const string W2EErrorCooldownResetKey = "zade_w2e_errorCooldownReset";

        //W2E defaults
        private const int DefaultChipsPerView = 15000;
        public const int DefaultRemainingViews = 0;
        private const int DefaultTimeout = 10;
        private const long DefaultUpdateDelayMs = 1000;
        private const int DefaultConsecutiveErrorCap = 3;
        private const long DefaultCooldownLogWindowSeconds = 60;
        /// <summary>
        /// -1 turns the watch-to-earn popup after a lucky bonus off.
        /// </summary>
        private const long DefaultPostLuckyBonusCooldown = -1;
        private const long DefaultErrorCooldownSeconds = 60;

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

        //W2E texts, timing and cooldowns (seconds unless named Ms)
        public bool doesUserHaveVariableRewards = false;
        public string w2eBuyPageRewardText = string.Empty;
        public string noneAvailableBodyText = string.Empty;
        public string firstViewBodyText = string.Empty;
        public string secondViewBodyText = string.Empty;
        /// <summary>
        /// These initializers reuse the same Default constants as the lookups, so the
        /// null-dictionary case matches the missing-key case for them.
        /// </summary>
        public long w2eUpdateDelayMs = DefaultUpdateDelayMs;
        public int w2eConsecutiveErrorCap = DefaultConsecutiveErrorCap;
        public long cooldownLogWindowSeconds = DefaultCooldownLogWindowSeconds;
        public long postLuckyBonusCooldown = DefaultPostLuckyBonusCooldown;
        public long w2ePreloadCooldownSeconds = 0;
        public long preloadCooldownResetDelta = 0;
        public long w2eErrorCooldownSeconds = DefaultErrorCooldownSeconds;
        public long errorCooldownResetDelta = 0;

        //MGLI variables and values
        public string mglImageUrl = string.Empty;
        public bool shouldShowMglBadge = false;
        public string mglBadgeText = string.Empty;
    }
}
