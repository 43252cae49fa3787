// Stands in for the game's EP endpoint: <baseUrl>/ep.php?...&cmd=<CMD>&zsig=... Every answer is
// {"<CMD>": {"err": 1, "res": ...}}, the element named after the command that EPRequest unwraps;
// err > 0 is a success, a refused command has err -1. The commands: the logins (guest, secure
// guest, Facebook), logout, the SmartFox server list (SFX), and the others the client sends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    /// <summary>
    /// Thrown by a command to answer with err -1; sub, when given, goes in res.errcode.
    /// </summary>
    public class EpError : Exception
    {
        public readonly int subCode;

        public EpError(string message, int subCode = 0) : base(message)
        {
            this.subCode = subCode;
        }
    }

    public partial class EpService
    {
        public const int Success = 1;
        public const int Failure = -1;

        /// <summary>
        /// Server ids of the SmartFox list; all of them are this stand-in's SmartFox port, one per
        /// server type the client chooses between.
        /// </summary>
        public const int HoldemServerId = 1;
        public const int SitNGoServerId = 2;
        public const int ShootoutServerId = 3;
        public const int MttServerId = 4;

        private readonly Dictionary<string, Func<WebRequest, JsonNode>> commands = new Dictionary<string, Func<WebRequest, JsonNode>>();

        public EpService()
        {
            commands["GUEST_LOGIN"] = GuestLogin;
            commands["SECURE_GUEST_LOGIN"] = SecureGuestLogin;
            commands["SECURE_GUEST_SIGNUP"] = SecureGuestSignup;
            commands["SECURE_GUEST_RESTORE"] = SecureGuestRestore;
            commands["SECURE_GUEST_UPDATE_PASSWORD"] = SecureGuestUpdatePassword;
            commands["OAUTH2"] = FacebookLogin;
            commands["LOGOUT"] = Logout;
            commands["SFX"] = SmartfoxServers;
            RegisterOtherCommands();
            RegisterSettingsCommands();
        }

        partial void RegisterSettingsCommands();

        public JsonObject Answer(WebRequest request)
        {
            string command = request.query["cmd"] ?? string.Empty;
            Func<WebRequest, JsonNode> handler;
            if (!commands.TryGetValue(command, out handler))
            {
                ServerLog.Line("ep", "{0} <- unknown command, answering an error", command);
                return Wrap(command, Failure, "Unknown command " + command);
            }
            try
            {
                JsonNode result;
                lock (GameState.instance.sync)
                {
                    result = handler(request);
                }
                ServerLog.Line("ep", "{0} -> {1}", command, result == null ? "null" : result.ToJsonString());
                return Wrap(command, Success, result ?? new JsonObject());
            }
            catch (EpError e)
            {
                ServerLog.Line("ep", "{0} -> error {1} {2}", command, e.subCode, e.Message);
                JsonObject res = new JsonObject { ["error"] = e.Message };
                if (e.subCode != 0)
                {
                    res["errcode"] = e.subCode;
                }
                return Wrap(command, Failure, res);
            }
        }

        /// <summary>
        /// Key of a command's result under which it puts fields that go beside err and res (the
        /// chip gift commands answer their recipients as "fids" there).
        /// </summary>
        public const string PayloadKey = "__payload";

        private static JsonObject Wrap(string command, int err, JsonNode res)
        {
            JsonObject payload = new JsonObject { ["err"] = err };
            JsonObject resObject = res as JsonObject;
            JsonObject extra = resObject == null ? null : resObject[PayloadKey] as JsonObject;
            if (extra != null)
            {
                resObject.Remove(PayloadKey);
                foreach (KeyValuePair<string, JsonNode> field in new List<KeyValuePair<string, JsonNode>>(extra))
                {
                    extra.Remove(field.Key);
                    payload[field.Key] = field.Value;
                }
            }
            payload["res"] = res;
            return new JsonObject { [command] = payload };
        }

        #region Logins

        /// <summary>
        /// The result dictionary of every login: what UserData and PokerUserData read of it, the
        /// game-server credentials and the signed request later calls carry.
        /// </summary>
        public static JsonObject LoginResult(Player player)
        {
            JsonObject result = new JsonObject
            {
                ["snid"] = player.snid,
                ["uid"] = player.uidText,
                ["zid"] = player.uidText,
                ["first_name"] = player.firstName,
                ["last_name"] = player.lastName,
                ["picture"] = player.pictureUrl,
                ["created"] = player.isNew,
                ["sfx_zid"] = player.zid,
                ["sfx_hash"] = player.sfxHash,
                ["sfx_snid"] = player.snid,
                ["chips"] = player.chips,
                ["gold"] = player.gold,
                ["daily_drip"] = DailyDripData(player, false),
                ["signed_request"] = player.signedRequest
            };
            player.isNew = false;
            return result;
        }

        /// <summary>
        /// A guest account is the device's: the ipid of the request names it.
        /// </summary>
        private JsonNode GuestLogin(WebRequest request)
        {
            string ipid = request.Get("ipid", string.Empty);
            if (string.IsNullOrEmpty(ipid))
            {
                throw new EpError("No device id");
            }
            Player player = GameState.instance.FindPlayerBy(p => p.snid == Player.SnidGuest && p.ipid == ipid);
            if (player == null)
            {
                player = GameState.instance.CreatePlayer(Player.SnidGuest, null);
                player.ipid = ipid;
            }
            return LoginResult(player);
        }

        private JsonNode SecureGuestLogin(WebRequest request)
        {
            string email = request.Get("email", string.Empty);
            string password = request.Get("password", string.Empty);
            Player player = GameState.instance.FindPlayerBy(p => p.snid == Player.SnidSecureGuest && string.Equals(p.email, email, StringComparison.OrdinalIgnoreCase));
            if (player == null || player.password != password)
            {
                throw new EpError("Wrong email or password");
            }
            JsonObject result = LoginResult(player);
            result["needs_password_reset"] = player.passwordRestored;
            return result;
        }

        /// <summary>
        /// Refusals carry the sub-codes SecureGuestSignupRequest names: -2 password length,
        /// -3 invalid email, -5 email exists.
        /// </summary>
        private JsonNode SecureGuestSignup(WebRequest request)
        {
            string email = request.Get("email", string.Empty).Trim();
            string password = request.Get("password", string.Empty);
            string confirm = request.Get("confirm", password);
            int at = email.IndexOf('@');
            if (at <= 0 || at == email.Length - 1 || email.IndexOf('.', at) < 0)
            {
                throw new EpError("Invalid email", -3);
            }
            if (password.Length < 6 || password.Length > 20 || password != confirm)
            {
                throw new EpError("Invalid password length", -2);
            }
            if (GameState.instance.FindPlayerBy(p => string.Equals(p.email, email, StringComparison.OrdinalIgnoreCase)) != null)
            {
                throw new EpError("Email exists", -5);
            }
            Player player = GameState.instance.CreatePlayer(Player.SnidSecureGuest, email.Substring(0, at));
            player.email = email;
            player.password = password;
            player.ipid = request.Get("ipid", string.Empty);
            return new JsonObject { ["created"] = true, ["uid"] = player.uidText };
        }

        /// <summary>
        /// The account gets a temporary password, mailed to it (here: written to the log); the
        /// login with it asks for a new one.
        /// </summary>
        private JsonNode SecureGuestRestore(WebRequest request)
        {
            string email = request.Get("email", string.Empty);
            Player player = GameState.instance.FindPlayerBy(p => string.Equals(p.email, email, StringComparison.OrdinalIgnoreCase));
            if (player == null)
            {
                throw new EpError("No account with this email");
            }
            player.password = GameState.RandomToken(4);
            player.passwordRestored = true;
            ServerLog.Line("ep", "mail to {0}: your temporary password is {1}", email, player.password);
            return new JsonObject { ["sent"] = true };
        }

        private JsonNode SecureGuestUpdatePassword(WebRequest request)
        {
            string email = request.Get("email", string.Empty);
            Player player = GameState.instance.FindPlayerBy(p => string.Equals(p.email, email, StringComparison.OrdinalIgnoreCase));
            if (player == null || player.password != request.Get("old_password", string.Empty))
            {
                throw new EpError("Wrong email or password");
            }
            string newPassword = request.Get("new_password", string.Empty);
            if (newPassword.Length < 6 || newPassword.Length > 20)
            {
                throw new EpError("Invalid password length", -2);
            }
            player.password = newPassword;
            player.passwordRestored = false;
            return new JsonObject { ["updated"] = true };
        }

        /// <summary>
        /// One account per Facebook access token; a guest upgrading (guest2fb=1) keeps its chips.
        /// </summary>
        private JsonNode FacebookLogin(WebRequest request)
        {
            string token = request.Get("access_token", string.Empty);
            if (string.IsNullOrEmpty(token))
            {
                throw new EpError("No access token");
            }
            Player player = GameState.instance.FindPlayerBy(p => p.snid == Player.SnidFacebook && p.accessToken == token);
            if (player == null)
            {
                player = GameState.instance.CreatePlayer(Player.SnidFacebook, null);
                player.accessToken = token;
                if (request.Get("guest2fb", "0") == "1")
                {
                    string ipid = request.Get("ipid", string.Empty);
                    Player guest = GameState.instance.FindPlayerBy(p => p.snid == Player.SnidGuest && p.ipid == ipid);
                    if (guest != null)
                    {
                        player.chips = guest.chips;
                        player.gold = guest.gold;
                    }
                }
            }
            JsonObject result = LoginResult(player);
            result["is_app_user"] = true;
            return result;
        }

        private JsonNode Logout(WebRequest request)
        {
            Player player = request.FindPlayer();
            return new JsonObject { ["loggedOut"] = player != null };
        }

        #endregion

        /// <summary>
        /// PokerSession reads sfxlist {sfx, port, sfxtype, totalUsers} by server id, the preferred
        /// ids point.serverID, mtt.serverID, sitngo.sitNGoID and shootout.{first value}, and the
        /// login variables phpToSfxVars {phpToSfxVars, hideGifts}. Every server is this stand-in.
        /// </summary>
        private JsonNode SmartfoxServers(WebRequest request)
        {
            JsonObject hosts = new JsonObject();
            JsonObject ports = new JsonObject();
            JsonObject types = new JsonObject();
            AddServer(hosts, ports, types, HoldemServerId, "holdem");
            AddServer(hosts, ports, types, SitNGoServerId, "sitngo");
            AddServer(hosts, ports, types, ShootoutServerId, "shootout3");
            AddServer(hosts, ports, types, MttServerId, "mtt");

            int online = 0;
            foreach (Player player in GameState.instance.playersByZid.Values)
            {
                if (player.roomId >= 0)
                {
                    online++;
                }
            }

            Player caller = request.FindPlayer();
            return new JsonObject
            {
                ["sfxlist"] = new JsonObject
                {
                    ["sfx"] = hosts,
                    ["port"] = ports,
                    ["sfxtype"] = types,
                    ["totalUsers"] = online
                },
                ["point"] = new JsonObject { ["serverID"] = HoldemServerId },
                ["mtt"] = new JsonObject { ["serverID"] = MttServerId },
                ["sitngo"] = new JsonObject { ["sitNGoID"] = SitNGoServerId },
                ["shootout"] = new JsonObject { ["first"] = ShootoutServerId },
                ["phpToSfxVars"] = new JsonObject
                {
                    ["phpToSfxVars"] = new JsonObject
                    {
                        ["uid"] = caller == null ? string.Empty : caller.uidText,
                        ["ts"] = AjaxService.Now()
                    },
                    ["hideGifts"] = "0"
                }
            };
        }

        private static void AddServer(JsonObject hosts, JsonObject ports, JsonObject types, int id, string type)
        {
            string key = id.ToString(CultureInfo.InvariantCulture);
            hosts[key] = "127.0.0.1";
            ports[key] = GameState.instance.sfxPort.ToString(CultureInfo.InvariantCulture);
            types[key] = type;
        }
    }
}
