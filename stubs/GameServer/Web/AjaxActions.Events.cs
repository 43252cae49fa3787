// Stands in for the AJAX actions of loyalty, leagues, challenges, tickets and tournaments
// (configurations, competition events, outros): what each player has of them is kept beside the
// player (EventsPlayer) and goes with the players when the state is reset.
using System;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    public partial class AjaxService
    {
        private void RegisterEventActions()
        {
            // LoyaltyFeature: the player's points, the points not yet shown in the lobby and the
            // current tier on every answer; the tiers, benefits, FAQ and ways of earning points
            // when the client asks for all the data (its first fetch).
            On("Loyalty_GetLoyaltyData", call =>
            {
                Player player = call.RequirePlayer();
                EventsPlayer events = EventsOf(player);
                bool all = call.GetBool("shouldFetchAllData");
                JsonObject data = new JsonObject
                {
                    ["loyaltyPoints"] = player.loyaltyPoints,
                    ["unseenLoyaltyPoints"] = Math.Max(0, player.loyaltyPoints - events.loyaltyPointsSeen),
                    ["currentTier"] = LoyaltyTier(LoyaltyTierIndex(player.loyaltyPoints)),
                    ["shouldFetchAllData"] = all
                };
                if (all)
                {
                    JsonArray tiers = new JsonArray();
                    for (int i = 0; i < LoyaltyTierNames.Length; i++)
                    {
                        tiers.Add(LoyaltyTier(i));
                    }
                    data["tiersInfo"] = tiers;
                    data["benefitsInfo"] = new JsonObject
                    {
                        ["chipPurchase"] = LoyaltyListEntry("Chip purchase bonus", "+{0}% chips on every purchase", "icon_chips"),
                        ["goldPurchase"] = LoyaltyListEntry("Gold purchase bonus", "+{0}% gold on every purchase", "icon_gold"),
                        ["chipGift"] = LoyaltyListEntry("Daily chip gift", "x{0} daily gift", "icon_gift"),
                        ["vipSupport"] = LoyaltyListEntry("VIP support", "Priority support", "icon_support")
                    };
                    data["accumulationInfo"] = new JsonObject
                    {
                        ["purchase"] = LoyaltyListEntry("Buy chips or gold", "1 point per cent spent", "icon_purchase"),
                        ["play"] = LoyaltyListEntry("Play hands", "1 point per 10 hands", "icon_play"),
                        ["levelUp"] = LoyaltyListEntry("Level up", "25 points per level", "icon_level")
                    };
                    data["faqInfo"] = new JsonArray
                    {
                        new JsonObject { ["title"] = "What are loyalty points?", ["body"] = "Points you earn by playing and buying.", ["assetAtlas"] = "LoyaltyAtlas", ["assetSprite"] = "faq_points" },
                        new JsonObject { ["title"] = "How do I reach the next tier?", ["body"] = "Earn the points the next tier asks for.", ["assetAtlas"] = "LoyaltyAtlas", ["assetSprite"] = "faq_tiers" }
                    };
                }
                return new JsonObject { ["loyaltyResponseData"] = data };
            });

            // The lobby showed the "+N points" floater: those points are seen.
            On("Loyalty_MarkSeenLobbyPoints", call =>
            {
                Player player = call.RequirePlayer();
                EventsPlayer events = EventsOf(player);
                events.loyaltyPointsSeen = Math.Min(player.loyaltyPoints, events.loyaltyPointsSeen + Math.Max(0, call.GetLong("displayedPoints")));
                return new JsonObject { ["seen"] = true };
            });

            // TicketRewardsFeature: tickets and, per reward tier, its cost in tickets and texts; a
            // redeem spends the tier's tickets and answers the tickets left (apt) and the reward
            // (c chips, xp, g gold), which the player's balances take.
            On("TicketRewards_GetTickets", call =>
            {
                JsonObject tiers = new JsonObject();
                for (int i = 0; i < TicketTierKeys.Length; i++)
                {
                    tiers[TicketTierKeys[i]] = new JsonObject
                    {
                        ["ticketAmount"] = TicketTierCosts[i],
                        ["localizedTitle"] = TicketTierTitles[i] + " reward",
                        ["localizedGetMoreText"] = "Get " + TicketTierCosts[i] + " tickets"
                    };
                }
                return new JsonObject { ["tickets"] = call.RequirePlayer().tickets, ["rewardsLocalizedData"] = tiers };
            });
            On("TicketRewards_RedeemTicketsForRewards", call =>
            {
                Player player = call.RequirePlayer();
                int tier = Array.IndexOf(TicketTierKeys, call.GetString("rewardTier"));
                if (tier < 0)
                {
                    throw new AjaxError(-2, "Unknown reward tier");
                }
                if (player.tickets < TicketTierCosts[tier])
                {
                    throw new AjaxError(-3, "Not enough tickets");
                }
                player.tickets -= TicketTierCosts[tier];
                player.chips += TicketTierChips[tier];
                player.gold += TicketTierGold[tier];
                return new JsonObject
                {
                    ["apt"] = player.tickets,
                    ["rewardData"] = new JsonObject { ["c"] = TicketTierChips[tier], ["xp"] = TicketTierXp[tier], ["g"] = TicketTierGold[tier] }
                };
            });

            On("TournamentOutroTreatment_Get", call => new JsonObject { ["td"] = new JsonArray() });
        }
        /// <summary>
        /// The ticket reward tiers (bronze, silver, gold): cost in tickets and what each gives.
        /// </summary>
        public static readonly string[] TicketTierKeys = { "b", "s", "g" };
        private static readonly string[] TicketTierTitles = { "Bronze", "Silver", "Gold" };
        public static readonly int[] TicketTierCosts = { 5, 15, 40 };
        public static readonly long[] TicketTierChips = { 1000, 5000, 20000 };
        private static readonly int[] TicketTierXp = { 10, 50, 200 };
        public static readonly int[] TicketTierGold = { 0, 1, 5 };

        /// <summary>
        /// The loyalty tiers, lowest first, and the points each starts at.
        /// </summary>
        public static readonly string[] LoyaltyTierNames = { "Bronze", "Silver", "Gold", "Platinum" };
        public static readonly long[] LoyaltyTierMinPoints = { 0, 1000, 5000, 20000 };

        private static readonly ConditionalWeakTable<Player, EventsPlayer> eventsByPlayer = new ConditionalWeakTable<Player, EventsPlayer>();

        /// <summary>
        /// What the stand-in keeps of the player's loyalty, leagues, challenges and tournaments.
        /// </summary>
        public static EventsPlayer EventsOf(Player player)
        {
            return eventsByPlayer.GetValue(player, p => new EventsPlayer());
        }

        public static int LoyaltyTierIndex(long points)
        {
            int index = 0;
            for (int i = 0; i < LoyaltyTierMinPoints.Length; i++)
            {
                if (points >= LoyaltyTierMinPoints[i])
                {
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// A tier as Tier reads it: index, client id (from 1), name, points range, benefits and
        /// the badge prefab; higher tiers give larger purchase bonuses.
        /// </summary>
        private static JsonObject LoyaltyTier(int index)
        {
            bool last = index == LoyaltyTierNames.Length - 1;
            int percent = 5 * index;
            return new JsonObject
            {
                ["tierIndex"] = index,
                ["tierClientId"] = index + 1,
                ["tierName"] = LoyaltyTierNames[index],
                ["minPoints"] = LoyaltyTierMinPoints[index],
                ["maxPoints"] = last ? LoyaltyTierMinPoints[index] * 10 : LoyaltyTierMinPoints[index + 1] - 1,
                ["tierAssetName"] = "LoyaltyBadge" + LoyaltyTierNames[index],
                ["tierBenefits"] = new JsonObject
                {
                    ["tierClientId"] = index + 1,
                    ["benefitDetails"] = new JsonObject
                    {
                        ["chipPurchase"] = new JsonObject { ["enabled"] = index > 0, ["multiplier"] = 1.0 + percent / 100.0, ["percent"] = percent },
                        ["goldPurchase"] = new JsonObject { ["enabled"] = index > 1, ["multiplier"] = 1.0 + percent / 100.0, ["percent"] = percent },
                        ["chipGift"] = new JsonObject { ["enabled"] = true, ["multiplier"] = 1 + index, ["percent"] = 0 },
                        ["vipSupport"] = new JsonObject { ["enabled"] = last, ["multiplier"] = 1, ["percent"] = 0 }
                    }
                }
            };
        }

        /// <summary>
        /// A benefit or a way of earning points, with its tooltip.
        /// </summary>
        private static JsonObject LoyaltyListEntry(string name, string cellText, string sprite)
        {
            return new JsonObject
            {
                ["localizedName"] = name,
                ["cellText"] = cellText,
                ["atlasName"] = "LoyaltyAtlas",
                ["spriteName"] = sprite,
                ["tooltip"] = new JsonObject
                {
                    ["tooltipIdentifier"] = sprite,
                    ["tooltipHeader"] = name,
                    ["tooltipText"] = cellText,
                    ["tooltipButtonText"] = string.Empty,
                    ["tooltipButtonAction"] = string.Empty
                }
            };
        }
    }
}
