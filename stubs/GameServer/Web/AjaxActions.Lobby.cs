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
        public static readonly string[] LobbyCards = { "HoldemCard", "JumpCard", "SitngoCard", "ShootoutCard", "MttCard", "CasinoSlotsCard" };

        /// <summary>
        /// The switches of the lobby, table finding, reconnect and first-time features, which the
        /// levers answer lists as featureEnables.
        /// </summary>
        public static readonly string[] LobbyFeatures =
        {
            "SmartLobby",
            "feature.UnifiedClient.TableList",
            "PlayNow",
            "feature.UnifiedClient.JumpPoker",
            "feature.UnifiedClient.Uber",
            "TableDisconnectManager",
            "LuckyBonusReplacementGrant",
            "LobbyFtueGetGrantAmount",
            "feature.UnifiedClient.FtueFeature",
            "feature.UnifiedClient.FtueStatusFeature"
        };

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
            On("TableQuickChat_GetMacros", call => new JsonObject { ["macros"] = macros.DeepClone() });

            // TableGiftFeature: categories by id; this server sells none.
            On("TableGifts_Get", call => new JsonObject { ["tableGifts"] = new JsonObject() });

            On("Uber_GetStatus", call => new JsonObject { ["u"] = false, ["a"] = false });
            On("Uber_Deauth", call => new JsonObject { ["u"] = false, ["a"] = false });


            On("Casino_Slots_GetMachineInfo", call => new JsonObject { ["machine"] = new JsonObject { ["name"] = call.GetString("themeName", "classic") } });
        }
    }
}
