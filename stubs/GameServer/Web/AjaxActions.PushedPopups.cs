// Stands in for what the game server puts in the messaging popups it pushes (UMT_POPUPS) that
// read values or a payload of their own: a surprise briefcase, a notification's and a link's
// reward (an entry "Name:expired" pushes it expired, "Name:gold" in gold), a poker envelope from
// a house player with the envelope's previous winners, the watch-to-earn offer, the leagues'
// introduction and a multi-table tournament's end and too-late notes; and the messaging answer
// to the introduction's confirm (the real-time event OnConfirmLeaguesV2FTUE): the League Center.
using System;
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    public partial class AjaxService
    {
        public const long SurpriseBriefcaseChips = 25000;
        public const long IncentiveChips = 10000;
        public const long IncentiveGold = 10;
        public const int IncentiveExpirationHours = 24;
        public const long EnvelopeChips = 5000;
        private const int LeagueCenterPopupId = 16;
        private const string LeaguesIntroConfirmedEvent = "OnConfirmLeaguesV2FTUE";

        /// <summary>
        /// The prefab of a UMT_POPUPS entry: the name before any ":variant".
        /// </summary>
        public static string PushedPopupPrefab(string entry)
        {
            return entry.Split(':')[0];
        }

        /// <summary>
        /// Sets the values (texts as localization keys or the server's own, an OK button that
        /// dismisses) and the payload that the entry's popup class reads; false for a popup it
        /// doesn't fill.
        /// </summary>
        public static bool FillPushedPopup(string entry, JsonObject popup)
        {
            string[] parts = entry.Split(':');
            bool expired = Array.IndexOf(parts, "expired", 1) > 0;
            bool gold = Array.IndexOf(parts, "gold", 1) > 0;
            switch (parts[0])
            {
                case "SurpriseBriefcasePopup":
                    popup["values"] = PushedPopupValues("surpriseBriefcase.title", "surpriseBriefcase.body");
                    popup["payload"] = new JsonObject { ["isValid"] = !expired, ["amount"] = SurpriseBriefcaseChips, ["expirationHours"] = IncentiveExpirationHours };
                    return true;
                case "IncentivizedPNPopup":
                    popup["values"] = PushedPopupValues("incentivizedPN.chipReward.popup.title", "incentivizedPN.chipReward.popup.body");
                    popup["payload"] = new JsonObject { ["currency"] = gold ? "gold" : "chips", ["expired"] = expired, ["amount"] = gold ? IncentiveGold : IncentiveChips };
                    return true;
                case "IncentivizedLinksPopup":
                    popup["values"] = PushedPopupValues("incentivizedLink.title", "incentivizedLink.body");
                    popup["payload"] = new JsonObject
                    {
                        ["isValid"] = !expired,
                        ["amount"] = gold ? IncentiveGold : IncentiveChips,
                        ["type"] = gold ? "gold" : "chips",
                        ["expirationHours"] = IncentiveExpirationHours
                    };
                    return true;
                case "PokerEnvelopesPopup":
                    // PokerEnvelopesPopup reads the payload alone: sp/sn the sender's picture and
                    // name, cw the chips won, pw the previous winners {n, cw as text}.
                    popup["payload"] = new JsonObject
                    {
                        ["sp"] = GameState.instance.imageUrl + "/avatars/avatar_1.png",
                        ["sn"] = "House 1",
                        ["cw"] = EnvelopeChips,
                        ["pw"] = new JsonArray(new JsonObject { ["n"] = "House 2", ["cw"] = "10000" }, new JsonObject { ["n"] = "House 3", ["cw"] = "2500" })
                    };
                    return true;
                case "WatchToEarnMessagingPopup":
                    JsonObject watch = PushedPopupValues("watchToEarn.messaging.title", "watchToEarn.messaging.body");
                    watch.Remove("okTxt");
                    watch.Remove("okAct");
                    watch["watchTxt"] = "watchToEarn.button";
                    watch["watchAct"] = "dismiss";
                    popup["values"] = watch;
                    return true;
                case "LeaguesV2FtuePopup":
                    popup["values"] = new JsonObject { ["titleTxt"] = "leaguesv2.ftue.title" };
                    return true;
                case "MttOutroPopup":
                    popup["values"] = PushedPopupValues("Tournament over", "The tournament has ended. Thanks for playing, and see you at the next one!");
                    return true;
                case "MttTooLatePopup":
                    popup["values"] = PushedPopupValues("Too late to join", "This tournament has already started. Look for the next one in the lobby.");
                    return true;
                default:
                    return false;
            }
        }

        private static JsonObject PushedPopupValues(string title, string body)
        {
            return new JsonObject { ["titleTxt"] = title, ["bodyTxt"] = body, ["okTxt"] = "popup.confirm", ["okAct"] = "dismiss" };
        }

        /// <summary>
        /// The messaging answer to the leagues introduction's confirm: the League Center, queued
        /// behind the popup showing; null for another event.
        /// </summary>
        private static JsonObject LeagueCenterPopup(JsonObject trigger)
        {
            if (trigger["realTimeEventName"]?.ToString() != LeaguesIntroConfirmedEvent)
            {
                return null;
            }
            return new JsonObject
            {
                ["id"] = LeagueCenterPopupId,
                ["triggerId"] = LeagueCenterPopupId,
                ["prefabName"] = "LeagueCenterPopup",
                ["wait"] = "Wait",
                ["storePreference"] = "Store"
            };
        }
    }
}
