// Stands in for the account side of the game's AJAX backend: the levers of the sign-in features
// (experiments, messaging, request throttles), the version gating of the pre-auth config, and
// the messaging popups (UnifiedMessaging) of the account checks: at each app entry a player whose
// age is unconfirmed gets the age gate, else a warned one the chip-fraud warning, else one behind
// on the terms the terms update; each stops once the player accepts it. Without one, an app entry
// gets the prestitial ad and a later load of the lobby the interstitial (the ad slot,
// ZadeInterstitial, which the ad service fills or not).
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    public partial class AjaxService
    {
        public const int AgeGatePopupId = 11;
        public const int ChipFraudWarningPopupId = 12;
        public const int TermsPopupId = 13;
        private const int AppEntryTriggerId = 1;
        private const int AdPopupId = 14;
        private const int LobbyLoadTriggerId = 2;

        partial void AddAuthLevers(List<string> enables, JsonObject featureLevers)
        {
            enables.Add("feature.ExperimentRetriever");
            enables.Add("UnifiedMessaging");
            // RequestThrottler: one AuthenticationComplete trigger a session (the age gate's).
            featureLevers["UnifiedClient_RequestThrottling"] = new JsonObject
            {
                ["Throttles"] = "{\"throttles\":[{\"key\":\"AuthenticationComplete\",\"count\":1,\"timescale\":\"Session\",\"duration\":1}]}"
            };
        }

        /// <summary>
        /// Gating.ParseGatingData reads upgradeURL and either the hard gate (clientIsHardgated,
        /// title, body, buttonLabel) or the soft one (isClientSoftgated); null for an up-to-date
        /// client (query "v").
        /// </summary>
        private static JsonObject GatingData(AjaxCall call)
        {
            GameState state = GameState.instance;
            float version = GameState.Version(call.request.Get("v"));
            string upgradeUrl = state.baseUrl + "/upgrade";
            if (version < state.minimumClientVersion)
            {
                return new JsonObject
                {
                    ["upgradeURL"] = upgradeUrl,
                    ["clientIsHardgated"] = true,
                    ["title"] = "Update required",
                    ["body"] = "This version of the game is no longer supported. Please update to keep playing.",
                    ["buttonLabel"] = "Update"
                };
            }
            if (version < state.latestClientVersion)
            {
                return new JsonObject { ["upgradeURL"] = upgradeUrl, ["isClientSoftgated"] = true };
            }
            return null;
        }

        private void RegisterAuthActions()
        {
            // AjaxMessagingManager: the popups of a trigger ({id, triggerId, prefabName, values...}):
            // the account checks at app entry, else the ad slot; the ad slot at a later lobby load
            // (the one screen load asked about); the referral claimers on their event; the League
            // Center on the leagues introduction's confirm.
            On("UnifiedMessaging_GetPopups", call =>
            {
                JsonArray popups = new JsonArray();
                JsonObject trigger = call.requestData["triggerInfo"] as JsonObject;
                string type = trigger?["triggerType"]?.ToString();
                JsonObject popup = call.player == null || trigger == null ? null
                    : type == "AppEntry" ? AccountPopup(call.player) ?? AdPopup(AppEntryTriggerId)
                    : type == "SceneTransition" && trigger["destinationScene"]?.ToString() == LobbyScreenName ? AdPopup(LobbyLoadTriggerId)
                    : type == "RealTimeEvent" ? ReferralClaimersPopup(call.player, trigger) ?? LeagueCenterPopup(trigger) : null;
                if (popup != null)
                {
                    popups.Add(popup);
                }
                return new JsonObject { ["popups"] = popups, ["screenLoad"] = new JsonArray(LobbyScreenName) };
            });

            // A popup accepted ends its check for the player.
            On("UnifiedMessaging_RegisterPopupDisplayed", call =>
            {
                Player player = call.RequirePlayer();
                if (call.GetString("callbackAction") == "accepted")
                {
                    switch ((int)call.GetLong("popupId"))
                    {
                        case AgeGatePopupId:
                            player.ageConfirmed = true;
                            break;
                        case ChipFraudWarningPopupId:
                            player.chipFraudWarning = false;
                            break;
                        case TermsPopupId:
                            player.termsVersionAccepted = GameState.instance.termsVersion;
                            break;
                    }
                }
                return new JsonObject { ["registered"] = true };
            });
        }

        /// <summary>
        /// The first check the player has not passed: the client loads one popup at a time, so
        /// the next one comes with the next app entry.
        /// </summary>
        private static JsonObject AccountPopup(Player player)
        {
            GameState state = GameState.instance;
            if (!player.ageConfirmed)
            {
                return MessagingPopup(AgeGatePopupId, "GoogleAgeVerifyPopup", new JsonObject { ["titleTxt"] = "ageGate.title" });
            }
            if (player.chipFraudWarning)
            {
                return MessagingPopup(ChipFraudWarningPopupId, "ChipFraudWarningPopup",
                    new JsonObject { ["titleTxt"] = "chipFraudWarning.title", ["bodyTxt"] = "chipFraudWarning.body" });
            }
            if (player.termsVersionAccepted < state.termsVersion)
            {
                return MessagingPopup(TermsPopupId, "TOSUpdatePopup", new JsonObject
                {
                    ["titleTxt"] = "tosUpdate.title",
                    ["bodyTxt"] = "tosUpdate.body",
                    ["popupVersion"] = state.termsVersion,
                    ["tosAct"] = "goToDestination",
                    ["tosDest"] = state.baseUrl + "/terms",
                    ["privacyAct"] = "goToDestination",
                    ["privacyDest"] = state.baseUrl + "/privacy"
                });
            }
            return null;
        }

        private const string LobbyScreenName = "LobbyScreen";

        /// <summary>
        /// The full-screen ad slot: the client asks the ad service for the prestitial at app entry
        /// and for the interstitial at a screen load.
        /// </summary>
        private static JsonObject AdPopup(int triggerId)
        {
            return new JsonObject { ["id"] = AdPopupId, ["triggerId"] = triggerId, ["prefabName"] = "ZadeInterstitial" };
        }

        /// <summary>
        /// Queued behind the popup showing (wait and storePreference given), no close button, and
        /// the acceptance reported back.
        /// </summary>
        private static JsonObject MessagingPopup(int id, string prefabName, JsonObject values)
        {
            return new JsonObject
            {
                ["id"] = id,
                ["triggerId"] = AppEntryTriggerId,
                ["prefabName"] = prefabName,
                ["hasXOut"] = false,
                ["wait"] = "Wait",
                ["storePreference"] = "Store",
                ["callbackTriggers"] = "accepted",
                ["values"] = values
            };
        }
    }
}
