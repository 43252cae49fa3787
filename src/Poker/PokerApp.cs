/*
 * Defines the poker application on top of the shared casino app. It registers under the name
 * "Poker", offers a typed accessor over the shared instance, and seeds default lever values that
 * other code reads by key. These defaults include back-menu contents, popups allowed in
 * multi-table tournaments, connection timings, chip and avatar settings, and purchase timings.
 * GetUserData returns the current user's data when it is PokerUserData and null otherwise.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.Auth;
using Wellezo.Poker.GameModes;
using Wellezo.Poker.Notifications;
using Wellezo.Poker.Table;

namespace Wellezo.Poker
{
    public class PokerApp : CasinoApp
    {
        public const string AppIdKey = "AppId";
        public const string GameSkuKey = "GameSku";

        /// <summary>
        /// Hides the base accessor. When the shared instance is missing or not a PokerApp, it logs
        /// an error and still returns null, so callers must check the result.
        /// </summary>
        public static new PokerApp instance
        {
            get
            {
                PokerApp pokerApp = CasinoApp.instance as PokerApp;
                if (pokerApp == null)
                {
                    Singleton<Log>.instance.Error("PokerApp.get_instance encountered null instance");
                }
                return pokerApp;
            }
        }

        public PokerApp()
            : base("Poker")
        {
        }

        public override void SetupDefaultLevers()
        {
            // Base defaults are set first, so any key set below replaces the base value.
            base.SetupDefaultLevers();

            // Default fallback apps when looking up levers
            levers.Set(CasinoApp.FallbackAppsKey, new string[] { "Poker", "Casino" });

            levers.Set(AppIdKey, "1");

            // The default SKU is set first and overwritten when the device reports the matching
            // carrier id; the later Set wins.
            levers.Set(GameSkuKey, GameSku.Android);
            if (DeviceInfo.currentDevice.carrierId == DeviceBase.CarrierId.Amazon)
            {
                levers.Set(GameSkuKey, GameSku.Amazon);
            }

            levers.Set("feature.UnifiedClient.FriendCacheExpireTime", 30); //in seconds

            //Back Menu Configuration
            string[] holdemBackMenuItems = new string[]{
                "RTLMenuButton",
                "StandUpMenuButton",
                "NewTableMenuButton",
                "SelectNewTableMenuButton" };
            string[] jumpBackMenuItems = new string[]{
                "RTLMenuButton" };
            string[] defaultBackMenuItems = new string[]{
                "RTLMenuButton" };
            string[] mttBackMenuItems = new string[]{
                "RTLMenuButton" };

            // Popups allowed while in a multi-table tournament.
            string[] mttAllowedPopUps = new string[] {
                "Blinds Popup",
                "ChatWindowPopup",
                "BackMenu",
                "ProfilePopup",
                "SideProfilePopup",
                "AvatarSelectionPopup",
                "CompareStatsPopup",
                "Table_Gifting_Prefab",
                "SendChipGiftsPopup",
                "MessagingPopup",
                "RtlPopup",
                "QuickChatModal",
                "SideQuickChatModal",
                "TableReconnectedBanner",
                "ReconnectBanner",
				"MTTOutroPopup",
                "ReportAbusePopup",
                "ReportAbuseResponsePopup",
                "ChallengeSidePopup",
                "LeaguesCareerPopup"
            };

            // Each back-menu key gets its own array. The holdem menu has four buttons, while the
            // jump, default and MTT menus each list only the RTL button.
            levers.Set("feature.UnifiedClient.HoldemBackMenuItems", holdemBackMenuItems);
            levers.Set("feature.UnifiedClient.JumpBackMenuItems", jumpBackMenuItems);
            levers.Set("feature.UnifiedClient.DefaultBackMenuItems", defaultBackMenuItems);
            levers.Set("feature.UnifiedClient.MttBackMenuItems", mttBackMenuItems);
            // Adding or removing an allowed popup means editing the array above; the lever key
            // stays the same.
            levers.Set("feature.UnifiedClient.MttAllowedPopups", mttAllowedPopUps);

            int[] categoryIdsActiveList = new int[]{
                4,
                11
            };
            levers.Set("feature.UnifiedClient.tableGiftsActiveCategories", categoryIdsActiveList);

            // The heartbeat is stored as a float, while the attempt count and delay are ints; a
            // delay of 1000 milliseconds is one second.
            levers.Set("feature.UnifiedClient.ZoomHeartbeat", 60f);
            levers.Set("feature.UnifiedClient.ZoomConnectionAttempts", 5);
            levers.Set("feature.UnifiedClient.ZoomDelayInMilliseconds", 1000);
            // Stored as the enum's int value, not as the enum itself.
            levers.Set("feature.UnifiedClient.ChipResolution", (int)EChipResolution.HD);
            levers.Set("feature.UnifiedClient.chipImageFolder", String.Empty);
            levers.Set("feature.UnifiedClient.avatarFolder", "avatars");
            levers.Set("feature.UnifiedClient.defaultAvatarPicture", "http://images.example/img/uc/avatars/avatar_crunch_l.png");
            levers.Set("feature.UnifiedClient.defaultAvatarPictureBig", "http://images.example/img/uc/avatars/avatar_crunch_h.png");
            levers.Set("feature.UnifiedClient.defaultAvatarPictureSmall", "http://images.example/img/uc/avatars/avatar_crunch_s.png");
            levers.Set("feature.UnifiedClient.ExperimentDomain", "Mobile");

            // Maps popup keys to names, wrapped in a CheckableDictionary before being stored as
            // the lever value.
            Dictionary<string, object> hashPopUpExperiment = new Dictionary<string, object>
            {
                { "ratingPrompt.title", "rate_app" },
                { "RNGBanner", "rng_banner" }
            };
            CheckableDictionary experimentCheckableObject = new CheckableDictionary(hashPopUpExperiment);
            levers.Set("feature.UnifiedClient.PopupClassNames", experimentCheckableObject);

            // Stored as a float, in seconds going by the key name.
            levers.Set("feature.UnifiedClient.SecondsToDisableBuybutton", 3f);
            levers.Set("feature.UnifiedClient.CustomSaleTimeoutPeriodInMilliseconds", 15000); // 15 seconds
        }

        /// <summary>
        /// Returns null when there is no user or the user data is not PokerUserData.
        /// </summary>
        public PokerUserData GetUserData()
        {
            PokerUserData pokerUserData = null;
            if (this.user != null)
            {
                pokerUserData = (this.user.userData as PokerUserData);
            }
            return pokerUserData;
        }
    }
}
