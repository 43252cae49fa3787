// Stands in for the AJAX actions of the server-driven popups: the configuration of a generic
// popup feature (GenericPopup_GetConfiguration: texts, buttons, the chips it grants and, for
// Player Love Week, the day of the week and the player's grant), its views and its chip grant,
// once per player and feature, from that configuration.
using System;
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    public partial class AjaxService
    {
        /// <summary>
        /// The generic popup features the stand-in runs and the chips each grants.
        /// </summary>
        public const string WelcomeChipsFeature = "welcomeChips";
        public const string PlayerLoveWeekFeature = "playerLoveWeek";
        public const long WelcomeChipsGrant = 5000;
        public const long PlayerLoveWeekGrant = 2500;

        /// <summary>
        /// Registered with the events' actions, after the economy's: these answers replace its
        /// placeholders for the same actions.
        /// </summary>
        private void RegisterPopupActions()
        {
            On("GenericPopup_GetConfiguration", call =>
            {
                Player player = call.RequirePlayer();
                string feature = call.GetString("feature");
                JsonObject configuration;
                if (feature == WelcomeChipsFeature)
                {
                    configuration = GenericPopupConfiguration(feature, "Welcome to the tables!", "Collect free chips to get started.", WelcomeChipsGrant,
                        GenericPopupButton("Collect", "chipGrant"), GenericPopupButton("Get more chips", "showBuyPage"));
                }
                else if (feature == PlayerLoveWeekFeature)
                {
                    if (player.playerLoveWeekStart == DateTime.MinValue)
                    {
                        player.playerLoveWeekStart = DateTime.UtcNow.Date;
                    }
                    configuration = GenericPopupConfiguration(feature, "Player Love Week", "A gift for every day of the week.", PlayerLoveWeekGrant,
                        GenericPopupButton("Collect", "chipGrant"));
                    configuration["day"] = Math.Min(7, 1 + (DateTime.UtcNow.Date - player.playerLoveWeekStart).Days);
                    configuration["feedInfo"] = new JsonObject();
                    configuration["alreadyGranted"] = player.genericPopupGrants.Contains(feature);
                    configuration["currentShares"] = "0";
                    configuration["shareGoal"] = "3";
                    configuration["sharePercent"] = 0;
                }
                else
                {
                    throw new AjaxError(-2, "Unknown popup feature");
                }
                return new JsonObject { ["GenericPopupConfiguration"] = configuration };
            });
            On("GenericPopup_PopupViewed", call => new JsonObject { ["viewed"] = true });

            // The chips of the feature's configuration, once per player.
            On("GenericPopup_ChipGrant", call =>
            {
                Player player = call.RequirePlayer();
                string feature = call.GetString("feature");
                long grant = feature == WelcomeChipsFeature ? WelcomeChipsGrant : feature == PlayerLoveWeekFeature ? PlayerLoveWeekGrant : 0;
                bool granted = grant > 0 && player.genericPopupGrants.Add(feature);
                if (granted)
                {
                    player.chips += grant;
                }
                return new JsonObject { ["didGrantChips"] = granted, ["chipsAdded"] = granted ? grant : 0 };
            });
        }

        /// <summary>
        /// A configuration as GenericPopupData reads it: referrer, labels as {string}, the chips
        /// to grant (as text), the close button and up to two buttons {button_label, button_function}.
        /// </summary>
        private static JsonObject GenericPopupConfiguration(string feature, string primary, string secondary, long chips, params JsonObject[] buttons)
        {
            return new JsonObject
            {
                ["referrer"] = feature,
                ["primary_label"] = new JsonObject { ["string"] = primary },
                ["secondary_label"] = new JsonObject { ["string"] = secondary },
                ["chip_grant_amount"] = chips.ToString(CultureInfo.InvariantCulture),
                ["close_button_enabled"] = true,
                ["buttons"] = new JsonArray(buttons)
            };
        }

        private static JsonObject GenericPopupButton(string label, string function)
        {
            return new JsonObject { ["button_label"] = new JsonObject { ["string"] = label }, ["button_function"] = function };
        }
    }
}
