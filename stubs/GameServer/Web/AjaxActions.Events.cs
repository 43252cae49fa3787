// Stands in for the AJAX actions of loyalty, tickets and tournament outros. Leagues, challenges,
// competition events, MTT and shootout configuration are not answered (an error answer, which
// their features treat as the feature being off).
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    public partial class AjaxService
    {
        private void RegisterEventActions()
        {
            // LoyaltyFeature: loyaltyPoints, unseenLoyaltyPoints and currentTier on every answer;
            // the static tier data only when shouldFetchAllData is set, which it is not.
            On("Loyalty_GetLoyaltyData", call =>
            {
                Player player = call.RequirePlayer();
                return new JsonObject
                {
                    ["loyaltyResponseData"] = new JsonObject
                    {
                        ["loyaltyPoints"] = player.loyaltyPoints,
                        ["unseenLoyaltyPoints"] = 0,
                        ["currentTier"] = 0,
                        ["shouldFetchAllData"] = false
                    }
                };
            });
            On("Loyalty_MarkSeenLobbyPoints", call => new JsonObject { ["seen"] = true });

            // TicketRewardsFeature: tickets and the rewards per tier; a redeem answers the
            // tickets left (apt) and the reward (c chips, xp, g gold).
            On("TicketRewards_GetTickets", call => new JsonObject
            {
                ["tickets"] = call.RequirePlayer().tickets,
                ["rewardsLocalizedData"] = new JsonObject
                {
                    ["b"] = new JsonObject { ["c"] = 1000, ["xp"] = 10, ["g"] = 0 },
                    ["s"] = new JsonObject { ["c"] = 5000, ["xp"] = 50, ["g"] = 1 },
                    ["g"] = new JsonObject { ["c"] = 20000, ["xp"] = 200, ["g"] = 5 }
                }
            });
            On("TicketRewards_RedeemTicketsForRewards", call =>
            {
                Player player = call.RequirePlayer();
                if (player.tickets <= 0)
                {
                    throw new AjaxError(-3, "No tickets");
                }
                player.tickets--;
                player.chips += 1000;
                return new JsonObject { ["apt"] = player.tickets, ["rewardData"] = new JsonObject { ["c"] = 1000, ["xp"] = 10, ["g"] = 0 } };
            });

            On("TournamentOutroTreatment_Get", call => new JsonObject { ["td"] = new JsonArray() });
        }
    }
}
