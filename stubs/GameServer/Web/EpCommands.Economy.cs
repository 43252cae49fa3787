// Stands in for the daily drip's state as the EP answers give it: the claim (DAILYDRIP_CLAIM) and
// the login's user data ("daily_drip"), from whether the player claimed it.
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    public partial class EpService
    {
        /// <summary>
        /// DailyDripFeature reads err, first_view, total_chips and variant {key: {eligible,
        /// awarded, preMult, postMult, nextClaimTime}}; awarded is true only in the answer of the
        /// claim that paid the drip.
        /// </summary>
        public static JsonObject DailyDripData(Player player, bool awarded)
        {
            return new JsonObject
            {
                ["err"] = 0,
                ["first_view"] = awarded,
                ["total_chips"] = player.chips,
                ["variant"] = new JsonObject
                {
                    ["default"] = new JsonObject
                    {
                        ["eligible"] = !player.dailyDripClaimed,
                        ["awarded"] = awarded,
                        ["preMult"] = 2,
                        ["postMult"] = 4,
                        ["nextClaimTime"] = AjaxService.Now() + 24 * 3600
                    }
                }
            };
        }
    }
}
