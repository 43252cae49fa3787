// Stands in for the AJAX actions of chips and bonuses: generic popups and their chip grants,
// replacement and first-time grants, the lucky bonus pay table, the vault, spin-to-win,
// sweepstakes and the ad network (whose videos never play here, so no grant is validated).
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    public partial class AjaxService
    {
        public const long WelcomeGrant = 10000;

        /// <summary>
        /// The switches of the chip, purchase and ad features, which the levers answer lists as
        /// featureEnables.
        /// </summary>
        public static readonly string[] EconomyFeatures =
        {
            "ChipGifts",
            "SaleItemsFeature",
            "TwiceIsNice",
            "DailyDrip",
            "feature.UnifiedClient.Vault",
            "Sweepstakes",
            "feature.UnifiedClient.TrialPay",
            "feature.UnifiedClient.ZadeAdManager"
        };

        private void RegisterEconomyActions()
        {
            On("GenericPopup_GetConfiguration", call => new JsonObject { ["GenericPopupConfiguration"] = new JsonObject() });
            On("GenericPopup_PopupViewed", call => new JsonObject { ["viewed"] = true });
            On("GenericPopup_ChipGrant", call => new JsonObject { ["didGrantChips"] = false, ["chipsAdded"] = 0 });

            // LuckyBonusReplacementGrant and LobbyFtueGetGrantAmount: grantSuccessful, grantAmount;
            // the welcome grant is given once.
            On("Slots_ClaimReplacementLuckyBonusGrant", call => WelcomeGrantAnswer(call.RequirePlayer()));
            On("LobbyFtue_LobbyFtueGrant", call => WelcomeGrantAnswer(call.RequirePlayer()));

            // LuckyBonusFeature: LuckyBonusPaytableResponse.res, entries {amount, goldMultiplier}.
            On("Slots_LuckyBonusPayoutTable", call =>
            {
                JsonArray table = new JsonArray();
                foreach (long amount in new long[] { 1000, 2500, 5000, 10000, 25000 })
                {
                    table.Add(new JsonObject { ["amount"] = amount, ["goldMultiplier"] = new JsonObject { ["5"] = 4 } });
                }
                return new JsonObject { ["LuckyBonusPaytableResponse"] = new JsonObject { ["res"] = table } };
            });

            // VaultFeature: status notPurchased with the offer details (days, dailyChips, pid).
            On("Vault_GetData", call => new JsonObject
            {
                ["status"] = "notPurchased",
                ["subscribed"] = false,
                ["daysLeft"] = 0,
                ["timeLeftToClaim"] = 0,
                ["claimAmount"] = 0,
                ["details"] = new JsonObject { ["days"] = 7, ["dailyChips"] = 10000, ["pid"] = "vault_7_days" }
            });

            On("SpinToWin_Get", call => new JsonObject { ["hudOn"] = false, ["multipliers"] = new JsonArray() });
            On("Sweepstakes_GetInfo", call => new JsonObject
            {
                ["SweepstakesInfo"] = new JsonObject { ["daily_end_time"] = 0, ["prize_amount"] = 0, ["is_active"] = false }
            });

            On("Zade_ZadeAdManager", call => new JsonObject { ["zadeLevers"] = new JsonObject(), ["zade_shouldShowMglBadge"] = false });
            On("Zade_ValidateGrant", call => new JsonObject
            {
                ["grantStatus"] = "Failure",
                ["w2eImpressionId"] = call.GetString("impressionId", string.Empty),
                ["zade_w2e_remainingViews"] = 0,
                ["grantAmount"] = 0
            });
            On("Zade_VideoFinished", call => new JsonObject { ["recorded"] = true });
            On("Zade_MglPressed", call => new JsonObject { ["recorded"] = true });
            On("AdNetwork_UpdateViews", call => new JsonObject { ["recorded"] = true });
            On("AdNetwork_UpdateViewsPreVideo", call => new JsonObject { ["recorded"] = true });
        }

        private static JsonObject WelcomeGrantAnswer(Player player)
        {
            bool granted = !player.lobbyFtueGranted;
            if (granted)
            {
                player.lobbyFtueGranted = true;
                player.chips += WelcomeGrant;
                Sfx.SfxServer server = Sfx.SfxServer.instance;
                if (server != null)
                {
                    server.SendPoints(player);
                }
            }
            return new JsonObject { ["grantSuccessful"] = granted, ["grantAmount"] = granted ? WelcomeGrant : 0 };
        }
    }
}
