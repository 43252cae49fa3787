// Stands in for the AJAX actions of the League Center (LeagueCenterFeature's Leagues_V2_GetInfo,
// the introduction's Leagues_V2_SetLeaguesCenterFTUE) and for the levers of loyalty, leagues,
// challenges and tickets; what each player has of them is kept in EventsPlayer.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    public partial class AjaxService
    {
        partial void AddLoyaltyLevers(List<string> enables, JsonObject featureLevers)
        {
            enables.Add("feature.UnifiedClient.LeagueCenter");
        }

        private void RegisterLoyaltyActions()
        {
            // LeagueCenterFeature: the player's tier, the main tab's title and its icons (how the
            // week runs), and the questions of its FAQ.
            On("Leagues_V2_GetInfo", call => new JsonObject
            {
                ["tier"] = EventsOf(call.RequirePlayer()).leagueTier,
                ["details"] = new JsonObject
                {
                    ["t"] = LeagueCenterEntry("Weekly leagues", "Play hands to earn points and climb your league's board."),
                    ["d"] = new JsonArray(
                        LeagueCenterEntry("Earn points", "Every hand you play earns league points."),
                        LeagueCenterEntry("Get promoted", "Finish in the promotion zone to move up a tier."),
                        LeagueCenterEntry("Collect tickets", "Each week's finish earns tickets to trade for rewards."))
                },
                ["faq"] = new JsonArray(
                    LeagueCenterEntry("When does a week end?", "Every Monday; the board then starts again."),
                    LeagueCenterEntry("Can I leave the leagues?", "Yes, switch them off in the League Center."))
            });

            // LeagueCenterFtuePopup: whether the League Center's introduction is still to show.
            On("Leagues_V2_SetLeaguesCenterFTUE", call =>
            {
                EventsPlayer events = EventsOf(call.RequirePlayer());
                events.leagueCenterFtue = call.GetBool("action", events.leagueCenterFtue);
                return new JsonObject { ["lcf"] = events.leagueCenterFtue };
            });
        }

        /// <summary>
        /// An icon, title or question of the League Center: its text and the atlas sprite it shows.
        /// </summary>
        private static JsonObject LeagueCenterEntry(string title, string body)
        {
            return new JsonObject { ["title"] = title, ["body"] = body, ["atlasName"] = "LeagueCenterAtlas", ["spriteName"] = "icon" };
        }
    }
}
