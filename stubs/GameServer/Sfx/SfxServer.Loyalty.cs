// Stands in for the game server's loyalty tier-up message: a player who logs in with loyalty
// points in a higher tier than the one last told of (points earned since, as the server's state
// holds them) gets the tier-up popup (LoyaltyTierUpPopup) pushed as umtPopup: the tiers gained
// and the texts of its intro and main pages; the first one a player gets opens with the loyalty
// program's introduction (its FTUE page).
using System.Text.Json.Nodes;
using GameServer.Web;

namespace GameServer.Sfx
{
    public partial class SfxServer
    {
        public const int LoyaltyTierUpPopupId = 30;

        public void SendLoyaltyTierUp(SfxClient client)
        {
            Player player = client.player;
            int previous = player.loyaltyTierShown;
            int tier = AjaxService.LoyaltyTierIndex(player.loyaltyPoints);
            if (tier <= previous)
            {
                return;
            }
            player.loyaltyTierShown = tier;
            string name = AjaxService.LoyaltyTierNames[tier];
            JsonObject payload = new JsonObject
            {
                ["isFtuePopup"] = previous == 0,
                ["previousTierIndex"] = previous,
                ["currentTierIndex"] = tier,
                ["ftue"] = new JsonObject { ["title"] = "VIP rewards", ["lowerLabel"] = "Earn loyalty points as you play and buy, and reach tiers with bigger benefits.", ["buttonText"] = "Show me" },
                ["popupIntro"] = new JsonObject { ["title"] = "Tier up!", ["upperLabel"] = "You reached", ["lowerLabel"] = name.ToUpperInvariant() },
                ["main"] = new JsonObject { ["title"] = "Welcome to " + name, ["upperLabel"] = "Your loyalty points earned you a new tier.", ["lowerLabel"] = "Its benefits are yours from now on.", ["buttonText"] = "See your benefits" }
            };
            JsonObject popup = new JsonObject
            {
                ["id"] = LoyaltyTierUpPopupId,
                ["triggerId"] = 1,
                ["prefabName"] = "LoyaltyTierUpPopup",
                ["wait"] = "Wait",
                ["storePreference"] = "Store",
                ["payload"] = payload
            };
            After(MessagingPopupDelayMilliseconds, () => client.Send(SfxMessages.XtJson("umtPopup", client.roomId, new JsonObject { ["popup"] = popup })));
        }
    }
}
