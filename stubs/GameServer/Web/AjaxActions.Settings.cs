// Stands in for the levers of the settings menu, feedback and notifications: the addresses the
// menu's links open (on this server), the sender id of push registration, and the feedback and
// Facebook permission switches.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    public partial class AjaxService
    {
        /// <summary>
        /// The push service's sender id the client registers for push notifications with.
        /// </summary>
        public const string PushSenderId = "100000000002";

        partial void AddSettingsLevers(List<string> enables, JsonObject featureLevers)
        {
            string pages = GameState.instance.baseUrl + "/pages/";
            JsonObject unified = (JsonObject)featureLevers["UnifiedClient"];
            unified["privacypolicyurl"] = pages + "privacy";
            unified["tosurl"] = pages + "terms";
            unified["forumsurl"] = pages + "forums";
            unified["supporturl"] = pages + "support";
            unified["certificationUrl"] = pages + "certification";
            unified["GoogleCloudMessagingSenderId"] = PushSenderId;
            // The rating popup (FeedbackPopup) rather than the older slider one.
            unified["ShowLegacyGiveFeedback"] = GameState.instance.legacyFeedback;
            enables.Add("feature.UnifiedClient.CanShowGiveFeedback");
            enables.Add("feature.UnifiedClient.ShowEditFacebookPermissionButton");
        }
    }

    public partial class EpService
    {
        partial void RegisterSettingsCommands()
        {
            // CasinoNotificationManager: the device's push token, kept for the player.
            commands["SET_DEVICE_TOKEN"] = request =>
            {
                RequirePlayer(request).deviceToken = request.Get("token", string.Empty);
                return new JsonObject { ["ok"] = true };
            };
        }
    }
}
