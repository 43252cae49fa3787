// Stands in for the game's AJAX backend: <ajaxPath>/<Action>.php with the form field
// zpAjaxRequest = {"action","actionOption","requestData"}. Every answer is the envelope the
// client's AjaxResponse reads: action, requestData (the request's, echoed), responseSuccess, responseCode, responseMessage,
// responseData. The actions themselves are in AjaxActions*.cs.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    /// <summary>
    /// One AJAX call: its request data and the player it comes from (null before login).
    /// </summary>
    public class AjaxCall
    {
        public string action;
        public WebRequest request;
        public JsonObject requestData;
        public Player player;

        public string GetString(string key, string fallback = null)
        {
            JsonNode node = requestData[key];
            if (node == null)
            {
                return fallback;
            }
            return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
        }

        public long GetLong(string key, long fallback = 0)
        {
            return Json.ToLong(requestData[key], fallback);
        }

        public bool GetBool(string key, bool fallback = false)
        {
            return Json.ToBool(requestData[key], fallback);
        }

        /// <summary>
        /// The calling player; the action fails when there is none.
        /// </summary>
        public Player RequirePlayer()
        {
            if (player == null)
            {
                throw new AjaxError(-2, "Not logged in");
            }
            return player;
        }
    }

    /// <summary>
    /// Thrown by an action to answer with responseSuccess false.
    /// </summary>
    public class AjaxError : Exception
    {
        public readonly int code;

        public AjaxError(int code, string message) : base(message)
        {
            this.code = code;
        }
    }

    public partial class AjaxService
    {
        public const int UnknownActionCode = -1;

        private readonly Dictionary<string, Func<AjaxCall, JsonObject>> actions = new Dictionary<string, Func<AjaxCall, JsonObject>>();

        public AjaxService()
        {
            RegisterStartActions();
            RegisterLobbyActions();
            RegisterSocialActions();
            RegisterEconomyActions();
            RegisterEventActions();
            RegisterCompetitionEventActions();
            RegisterLoyaltyActions();
            RegisterBonusActions();
            RegisterTablePlayActions();
        }

        private void On(string action, Func<AjaxCall, JsonObject> handler)
        {
            actions[action] = handler;
        }

        public JsonObject Answer(string action, WebRequest request)
        {
            AjaxCall call = new AjaxCall();
            call.action = action;
            call.request = request;
            call.requestData = new JsonObject();
            string payload = request.Get("zpAjaxRequest");
            if (!string.IsNullOrEmpty(payload))
            {
                JsonObject parsed = Json.ParseObject(payload);
                JsonObject data = parsed == null ? null : parsed["requestData"] as JsonObject;
                if (data != null)
                {
                    call.requestData = data;
                }
            }
            call.player = request.FindPlayer();

            Func<AjaxCall, JsonObject> handler;
            if (!actions.TryGetValue(action, out handler))
            {
                ServerLog.Line("ajax", "{0} <- unknown action, answering an error", action);
                return Envelope(action, false, UnknownActionCode, "Unknown action " + action, new JsonObject());
            }

            try
            {
                JsonObject data;
                lock (GameState.instance.sync)
                {
                    data = handler(call) ?? new JsonObject();
                }
                ServerLog.Line("ajax", "{0} player={1} -> {2}", action, call.player == null ? "-" : call.player.zid, data.ToJsonString());
                return Envelope(action, true, 0, "OK", data, call.requestData);
            }
            catch (AjaxError e)
            {
                ServerLog.Line("ajax", "{0} player={1} -> error {2} {3}", action, call.player == null ? "-" : call.player.zid, e.code, e.Message);
                return Envelope(action, false, e.code, e.Message, new JsonObject(), call.requestData);
            }
        }

        private static JsonObject Envelope(string action, bool success, int code, string message, JsonObject data, JsonObject requestData = null)
        {
            return new JsonObject
            {
                ["action"] = action,
                ["requestData"] = requestData == null ? new JsonObject() : requestData.DeepClone(),
                ["responseSuccess"] = success,
                ["responseCode"] = code,
                ["responseMessage"] = message,
                ["responseData"] = data
            };
        }

        /// <summary>
        /// Seconds since 1970, as the answers give times.
        /// </summary>
        public static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
