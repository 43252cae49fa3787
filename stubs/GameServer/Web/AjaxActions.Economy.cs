// Stands in for the AJAX actions of chips and bonuses: generic popups and their chip grants,
// replacement and first-time grants, the buy page's products and receipt verification (refused: no
// store can confirm a payment), the custom sale, the lucky bonus pay table, the vault, spin-to-win,
// sweepstakes and the ad network (whose videos never play here, so no grant is validated), and the
// offer wall's vendor levers; the table's bust-out sale and its free chips.
using System;
using System.Collections.Generic;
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
            "feature.UnifiedClient.CustomizedSale",
            "ChipGrantFeature",
            "feature.UnifiedClient.TrialPay",
            "feature.UnifiedClient.ZadeAdManager"
        };

        /// <summary>
        /// The offer wall vendor's identifier and currency, which the client reads as the levers
        /// trialpay.vic and trialpay.vicCur.
        /// </summary>
        public const string TrialPayVendorIdentifier = "poker-vic";
        public const string TrialPayVendorCurrency = "chips";

        /// <summary>
        /// Spin-to-win on, the chips button leading to the sale this server runs, and every player
        /// eligible for the offer wall.
        /// </summary>
        partial void AddEconomyLevers(List<string> enables, JsonObject featureLevers)
        {
            enables.Add("feature.UnifiedClient.SpinToWinFeature");
            enables.Add("feature.UnifiedClient.ChipsButtonDestination");
            enables.Add("trialpay.eligible");
        }

        private void RegisterEconomyActions()
        {
            // The offer wall's vendor levers are the app's, not the player's: they come with the
            // pre-auth levers (flat names), added to the start's answer.
            Func<AjaxCall, JsonObject> preAuth = actions["Config_PreAuth"];
            On("Config_PreAuth", call =>
            {
                JsonObject answer = preAuth(call);
                JsonObject levers = (JsonObject)answer["preAuthLevers"];
                levers["trialpay.vic"] = TrialPayVendorIdentifier;
                levers["trialpay.vicCur"] = TrialPayVendorCurrency;
                return answer;
            });

            // LuckyBonusReplacementGrant: grantSuccessful, grantAmount; the welcome grant is given
            // once.
            On("Slots_ClaimReplacementLuckyBonusGrant", call => WelcomeGrantAnswer(call.RequirePlayer()));
            // LobbyFtueGetGrantAmount: the welcome grant still to claim (the claim above grants it).
            On("LobbyFtue_LobbyFtueGrant", call => new JsonObject { ["grantSuccessful"] = !call.RequirePlayer().lobbyFtueGranted, ["grantAmount"] = WelcomeGrant });

            // LuckyBonusFeature: LuckyBonusPaytableResponse.res, entries {amount, goldMultiplier}.
            On("Slots_LuckyBonusPayoutTable", call =>
            {
                JsonArray table = new JsonArray();
                foreach (long amount in new long[] { 1000, 2500, 5000, 10000, 25000 })
                {
                    table.Add(new JsonObject { ["amount"] = amount, ["goldMultiplier"] = new JsonObject { ["2"] = 4, ["3"] = 6, ["6"] = 12 } });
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

            // PokerSaleItemsFeature: ChipProductsResponse.res {buy_page_details, <version>: {res:
            // {products}}} and GetTextsResponse with the buy page texts.
            On("Payments_GetChipProducts", call =>
            {
                JsonObject texts = new JsonObject();
                JsonArray keys = call.requestData["purchaseTextKeys"] as JsonArray;
                if (keys != null)
                {
                    foreach (JsonNode key in keys)
                    {
                        texts[key.GetValue<string>()] = "Buy";
                    }
                }
                return new JsonObject
                {
                    ["ChipProductsResponse"] = new JsonObject
                    {
                        ["res"] = new JsonObject
                        {
                            ["buy_page_details"] = new JsonObject { ["chip_title"] = "Chips", ["gold_title"] = "Gold" },
                            ["chip_products"] = Products("chips", ChipProducts),
                            ["gold_products"] = Products("gold", GoldProducts)
                        }
                    },
                    ["GetTextsResponse"] = texts
                };
            });

            // No store can be asked whether a receipt was paid, so no receipt is accepted and
            // nothing is granted.
            On("Payments_VerifyPurchase", call =>
            {
                call.RequirePlayer();
                throw new AjaxError(ReceiptRefusedCode, "The receipt could not be verified with the store");
            });

            // BaseCustomizedSaleFeature: the one sale this server runs (the chips button's
            // "customizedSale"), a day's chip packs ending at midnight UTC, in
            // SaleConfiguration; the table's bust-out sale (BustOutSale) to a player out of chips;
            // another sale type, or the bust-out sale to a player with chips, is refused.
            On("CustomSale_GetConfiguration", call =>
            {
                Player player = call.RequirePlayer();
                string source = call.GetString("source", string.Empty);
                if (source == BustOutSaleType && player.chips < BustOutFreeGrant)
                {
                    return BustOutSale();
                }
                if (source != CustomSaleType)
                {
                    throw new AjaxError(NoSuchSaleCode, "No sale of type " + source);
                }
                JsonArray packages = new JsonArray();
                foreach ((string pid, long amount) in ChipProducts)
                {
                    packages.Add(new JsonObject { ["pid"] = pid, ["name"] = pid, ["chips"] = amount * 2, ["oldChips"] = amount });
                }
                return new JsonObject
                {
                    ["SaleConfiguration"] = new JsonObject
                    {
                        ["popupPrefab"] = "CustomSalePopup",
                        ["packagesPrefab"] = "CustomSalePackage",
                        ["titleText"] = "Double chips",
                        ["bodyText"] = "Twice the chips on every pack today",
                        ["buyPageButtonText"] = "More packs",
                        ["time_remaining_in_seconds"] = SweepstakesSecondsLeft(),
                        ["isCacheable"] = true,
                        ["packages"] = packages
                    }
                };
            });
            // ChipGrantFeature, for the bust-out sale's free package: a player with fewer chips
            // than the grant gets it; the grant and the player's chips after it.
            On("CustomSale_GetBustOutFreeGrant", call =>
            {
                Player player = call.RequirePlayer();
                if (player.chips >= BustOutFreeGrant)
                {
                    throw new AjaxError(NoFreeGrantCode, "The player is not out of chips");
                }
                player.chips += BustOutFreeGrant;
                return new JsonObject { ["grantAmount"] = BustOutFreeGrant, ["total"] = player.chips };
            });
            // CustomSalePopup and PurchasablePackage: the sale stays valid until it ends.
            On("CustomSale_PopupViewed", call => new JsonObject { ["isSaleStillValid"] = SweepstakesSecondsLeft() > 0 });
            On("CustomSale_ItemPurchased", call => new JsonObject { ["isSaleStillValid"] = SweepstakesSecondsLeft() > 0 });

            // SpinToWinFeature: the lobby's spin-to-win HUD off ("ho") and the wheel's multipliers of
            // the pack ("mv", as text).
            On("SpinToWin_Get", call => new JsonObject { ["ho"] = false, ["mv"] = Json.Strings("1", "2", "3") });
            // SweepstakesFeature: the daily draw, with the seconds left until it ends at midnight UTC.
            On("Sweepstakes_GetInfo", call => new JsonObject
            {
                ["SweepstakesInfo"] = new JsonObject
                {
                    ["daily_end_time"] = SweepstakesSecondsLeft(),
                    ["prize_amount"] = SweepstakesPrize,
                    ["is_active"] = true
                }
            });

            // ZadeFeatureData: ads on, with a slot per kind, watch-to-earn on, the More Games badge
            // shown; nothing precached.
            On("Zade_ZadeAdManager", call => new JsonObject
            {
                ["zadeLevers"] = new JsonObject
                {
                    ["zade"] = true,
                    ["zade_moreGames"] = true,
                    ["zade_interstitialAd"] = true,
                    ["zade_prestitialAd"] = true,
                    ["zade_w2e_enabled"] = true,
                    ["zade_w2e_lb"] = true,
                    ["moreGamesListAdSlot"] = MoreGamesAdSlot,
                    ["interstitialAdSlot"] = InterstitialAdSlot,
                    ["prestitialAdSlot"] = PrestitialAdSlot,
                    ["w2eAdSlot"] = RewardedAdSlot,
                    ["zade_w2e_chipsPerView"] = W2eChipsPerView,
                    ["zade_w2e_remainingViews"] = 3,
                    ["zade_shouldShowMglBadge"] = true,
                    ["zade_MGLBadgeText"] = "New"
                }
            });
            On("Zade_ValidateGrant", call => new JsonObject
            {
                ["grantStatus"] = "Failure",
                ["w2eImpressionId"] = call.GetString("w2eImpressionId", string.Empty),
                ["zade_w2e_remainingViews"] = 0,
                ["grantAmount"] = 0
            });
            On("Zade_VideoFinished", call => new JsonObject { ["recorded"] = true });
            // The More Games badge goes once its list was seen.
            On("Zade_MglPressed", call => new JsonObject { ["zade_shouldShowMglBadge"] = false });
            On("AdNetwork_UpdateViews", call => new JsonObject { ["recorded"] = true });
            On("AdNetwork_UpdateViewsPreVideo", call => new JsonObject { ["recorded"] = true });
        }

        public const int ReceiptRefusedCode = 2001;
        public const int NoSuchSaleCode = 2002;
        public const string CustomSaleType = "customizedSale";
        public const int NoFreeGrantCode = 2003;
        public const string BustOutSaleType = "BustOut";
        public const long BustOutFreeGrant = 5000;

        /// <summary>
        /// The sale BustOutNotification asks for when the player at a table runs out of chips, in
        /// the popup and package views the chips button's sale has: a free package
        /// (FreeGrantPackage: pid, amount, buttonText) and the first two packs at twice the chips.
        /// </summary>
        private static JsonObject BustOutSale()
        {
            JsonArray packages = new JsonArray
            {
                new JsonObject { ["type"] = "freeGrant", ["pid"] = "bust_out_free_chips", ["amount"] = BustOutFreeGrant, ["buttonText"] = "Free" }
            };
            for (int i = 0; i < 2; i++)
            {
                packages.Add(new JsonObject { ["pid"] = ChipProducts[i].pid, ["name"] = ChipProducts[i].pid, ["chips"] = ChipProducts[i].amount * 2, ["oldChips"] = ChipProducts[i].amount });
            }
            return new JsonObject
            {
                ["SaleConfiguration"] = new JsonObject
                {
                    ["popupPrefab"] = "CustomizedSalePopup",
                    ["packagesPrefab"] = "CustomSalePackage",
                    ["titleText"] = "Out of chips",
                    ["bodyText"] = "Free chips to play on, or a pack at twice the chips",
                    ["buyPageButtonText"] = "More packs",
                    ["isCacheable"] = false,
                    ["packages"] = packages
                }
            };
        }

        public const string MoreGamesAdSlot = "poker_mgl";
        public const string InterstitialAdSlot = "poker_interstitial";
        public const string PrestitialAdSlot = "poker_prestitial";
        public const string RewardedAdSlot = "poker_w2e";
        public const int W2eChipsPerView = 500;
        public const long SweepstakesPrize = 1000000000;

        public static long SweepstakesSecondsLeft()
        {
            return 24 * 3600 - Now() % (24 * 3600);
        }

        /// <summary>
        /// The buy page's products: pid and amount.
        /// </summary>
        public static readonly (string pid, long amount)[] ChipProducts =
        {
            ("chips_pack_1", 100000),
            ("chips_pack_2", 500000),
            ("chips_pack_3", 2000000)
        };

        /// <summary>
        /// The pack whose purchase the spin-to-win wheel may multiply.
        /// </summary>
        public const string SpinToWinPid = "chips_pack_3";

        public static readonly (string pid, long amount)[] GoldProducts =
        {
            ("gold_pack_1", 50),
            ("gold_pack_2", 250)
        };

        private static JsonObject Products(string amountKey, (string pid, long amount)[] products)
        {
            JsonArray list = new JsonArray();
            foreach ((string pid, long amount) in products)
            {
                JsonObject product = new JsonObject { ["pid"] = pid, ["name"] = pid, [amountKey] = amount };
                if (pid == SpinToWinPid)
                {
                    product["STW_wheel"] = true;
                }
                list.Add(product);
            }
            return new JsonObject { ["res"] = new JsonObject { ["products"] = list } };
        }

        private static JsonObject WelcomeGrantAnswer(Player player)
        {
            bool granted = !player.lobbyFtueGranted;
            if (granted)
            {
                player.lobbyFtueGranted = true;
                // No pointsUpdate: the client adds the granted chips itself (LobbyFtuePopup).
                player.chips += WelcomeGrant;
            }
            return new JsonObject { ["grantSuccessful"] = granted, ["grantAmount"] = granted ? WelcomeGrant : 0 };
        }
    }
}
