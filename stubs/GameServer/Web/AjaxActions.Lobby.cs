// Stands in for the AJAX actions of the lobby and table screens: the smart lobby cards, player
// preferences, chat macros, table gifts, the Uber link state, feedback and the slot machine info.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    public partial class AjaxService
    {
        /// <summary>
        /// The lobby cards, by prefab name, in the order shown.
        /// </summary>
        public static readonly string[] LobbyCards = { "HoldemCard", "UberModeCard", "JumpCard", "SitngoCard", "ShootoutCard", "MttCard", "CasinoSlotsCard", "CompetitionEventsCard" };

        /// <summary>
        /// On, the table selector opens as HoldemTableSelectorPopup (off: the older popup, which
        /// this server's client has no view of).
        /// </summary>
        public const string SelectorPopupLever = "feature.UnifiedClient.UseAutoRebuyTopoff";

        /// <summary>
        /// The switches of the lobby, table finding, reconnect and first-time features, which the
        /// levers answer lists as featureEnables.
        /// </summary>
        public static readonly string[] LobbyFeatures =
        {
            "SmartLobby",
            "feature.UnifiedClient.TableList",
            SelectorPopupLever,
            "PlayNow",
            "feature.UnifiedClient.JumpPoker",
            "feature.UnifiedClient.Uber",
            "TableDisconnectManager",
            "LuckyBonusReplacementGrant",
            "LobbyFtueGetGrantAmount",
            "feature.UnifiedClient.FtueFeature",
            "feature.UnifiedClient.FtueStatusFeature"
        };

        /// <summary>
        /// The introductions a new player has not seen: the welcome grant popup and the Hold'em
        /// lobby card.
        /// </summary>
        public static readonly string[] FtueKeys = { "appEntryGrantPopup", "holdemCard" };

        /// <summary>
        /// The bets a slot machine offers, smallest first.
        /// </summary>
        public static readonly long[] SlotsBets = { 100, 500, 1000 };

        /// <summary>
        /// The slot machines' info feature, and the Uber login page the link button opens in its
        /// web view.
        /// </summary>
        partial void AddLobbyLevers(List<string> enables, JsonObject featureLevers)
        {
            enables.Add("SlotsMachineInfo");
            featureLevers["UnifiedClient"]["UberLoginUrl"] = GameState.instance.baseUrl + "/uber/login";
        }

        private static JsonObject MarkFtue(AjaxCall call)
        {
            Player player = call.RequirePlayer();
            string key = call.GetString("ftueKey");
            if (!string.IsNullOrEmpty(key))
            {
                player.ftueSeen[key] = true;
            }
            return new JsonObject { ["ftueKey"] = key };
        }

        private void RegisterLobbyActions()
        {
            // SmartLobbyAjaxHandlerV1 reads smartLobbyCards as prefab names; V2 as dictionaries
            // with name, prefab, button, header, subHeader and meta.
            On("SmartLobby_Get", call => new JsonObject { ["smartLobbyCards"] = Json.Strings(LobbyCards) });
            On("SmartLobby_V2_Get", call =>
            {
                JsonArray cards = new JsonArray();
                foreach (string card in LobbyCards)
                {
                    cards.Add(new JsonObject
                    {
                        ["name"] = card,
                        ["prefab"] = card,
                        ["button"] = "lobby.play",
                        ["header"] = string.Empty,
                        ["subHeader"] = string.Empty,
                        ["meta"] = new JsonObject()
                    });
                }
                return new JsonObject { ["smartLobbyCards"] = cards };
            });

            // PlayerPreferencesFeature: prefs {v, sfx, m, c, hsm, tqc}; a set stores what it is given.
            On("PlayerPreferencesStorage_Get", call =>
            {
                Player player = call.RequirePlayer();
                JsonObject prefs = new JsonObject();
                foreach (KeyValuePair<string, object> entry in player.preferences)
                {
                    prefs[entry.Key] = Json.FromValue(entry.Value);
                }
                return new JsonObject { ["prefs"] = prefs, ["error"] = 0 };
            });
            On("PlayerPreferencesStorage_Set", call =>
            {
                Player player = call.RequirePlayer();
                foreach (KeyValuePair<string, JsonNode> entry in call.requestData)
                {
                    if (entry.Key != "locale" && entry.Value != null)
                    {
                        player.preferences[entry.Key] = Json.ToBool(entry.Value, true);
                    }
                }
                return new JsonObject { ["error"] = 0 };
            });

            JsonArray macros = Json.Strings("Nice hand!", "Good game", "Thanks!", "Good luck", "Well played");
            On("UnifiedChat_GetChatInfo", call => new JsonObject { ["macros"] = macros.DeepClone() });
            // TableQuickChat: c {m, the macros offered after each way a hand ends; s, the popup at
            // the side (else at the bottom); t, the milliseconds a side popup stays, so that it
            // holds back no popup after the table's last hand}.
            On("TableQuickChat_GetMacros", call => new JsonObject
            {
                ["c"] = new JsonObject
                {
                    ["m"] = new JsonObject
                    {
                        ["foldHandEnds"] = Json.Strings("Nice hand!", "Good luck"),
                        ["foldHandDoesNotEnd"] = Json.Strings("Good luck", "Nice hand!"),
                        ["loseShowdown"] = Json.Strings("Nice hand!", "Well played"),
                        ["winByFold"] = Json.Strings("Thanks!", "Good game"),
                        ["winShowdown"] = Json.Strings("Thanks!", "Good game")
                    },
                    ["s"] = true,
                    ["t"] = 5000
                }
            });

            // TableGiftFeature: categories by id; this server sells none.
            On("TableGifts_Get", call => new JsonObject { ["tableGifts"] = new JsonObject() });

            // Uber: u, Uber mode offered (to every player); a, the player's Uber account linked.
            // Unlinking clears the link; linking happens on Uber's side (the player's state).
            On("Uber_GetStatus", call => new JsonObject { ["u"] = true, ["a"] = call.RequirePlayer().uberLinked });
            On("Uber_Deauth", call =>
            {
                call.RequirePlayer().uberLinked = false;
                return new JsonObject { ["u"] = true, ["a"] = false };
            });


            // FtueFeature: ftue is {key: seen} over the introductions of a new player; a key
            // marked seen (Ftue_MarkSeenFtueKey) or a flow marked complete stays so.
            On("Ftue_GetFtueData", call =>
            {
                Player player = call.RequirePlayer();
                JsonObject ftue = new JsonObject();
                foreach (string key in FtueKeys)
                {
                    bool seen;
                    ftue[key] = player.ftueSeen.TryGetValue(key, out seen) && seen;
                }
                return new JsonObject { ["ftue"] = ftue };
            });
            On("Ftue_MarkSeenFtueKey", call => MarkFtue(call));
            On("Ftue_MarkFtueComplete", call => MarkFtue(call));

            // SlotsMachineInfoFeature: the machine's theme, type, bets and pay lines (a pay line
            // is the row of each reel; the casino zone's spins pay on line 0).
            On("Casino_Slots_GetMachineInfo", call => new JsonObject
            {
                ["machine"] = new JsonObject
                {
                    ["themeName"] = call.GetString("machineName", Sfx.SfxServer.SlotsTheme),
                    ["machineType"] = "NORMAL",
                    ["machineMappings"] = new JsonObject { ["NORMAL"] = "NORMAL" },
                    ["betIncrements"] = new JsonArray(System.Array.ConvertAll(SlotsBets, bet => (JsonNode)bet)),
                    ["payLines"] = new JsonArray { new JsonArray(1, 1, 1), new JsonArray(0, 0, 0), new JsonArray(2, 2, 2) }
                }
            });
        }
    }
}
