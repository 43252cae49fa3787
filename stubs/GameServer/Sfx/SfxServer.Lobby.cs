// Stands in for a lost connection of the SmartFox game server: the host can drop a player's
// socket as a network failure would (the seat is kept, so the next login offers the rejoin).
// Also stands in for the casino zone (WellezoCasino) that the slots log into: its room list, a
// room's join, the slot game's join and a spin, answered as the slots packets read them (JSON
// xt); a spin's bet comes off the player's chips and a win goes back on. Not a slot server.
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer.Sfx
{
    public partial class SfxServer
    {
        public const string CasinoZone = "WellezoCasino";
        public const int SlotsRoomId = 2;
        public const string SlotsTheme = "HailCaesar";

        /// <summary>
        /// The stops of each of the three reels a spin lands on (position 0 to ReelStops - 1).
        /// </summary>
        public const int ReelStops = 5;

        /// <summary>
        /// Closes the socket of the player's connection without a logout; false when the player
        /// has none.
        /// </summary>
        public bool DropConnection(string zid)
        {
            lock (GameState.instance.sync)
            {
                Player player = GameState.instance.FindPlayer(zid);
                SfxClient client = player == null ? null : FindClient(player);
                if (client == null)
                {
                    return false;
                }
                ServerLog.Line("sfx", "{0}: connection dropped", client.name);
                client.Close();
                return true;
            }
        }

        /// <summary>
        /// The casino zone answers its login with the JSON "loginRequest" (CasinoZoneLogin).
        /// </summary>
        private static void CasinoLoggedIn(SfxClient client)
        {
            client.Send(SfxMessages.XtJson("loginRequest", -1, new JsonObject { ["status"] = "success" }));
        }

        private void HandleCasinoExtension(SfxClient client, SfxRequest request)
        {
            SfxData p = request.parameters;
            int roomId = (int)p.GetLong("roomId", -1);
            switch (request.command)
            {
                case "RoomList":
                    JsonArray rooms = new JsonArray { new JsonObject { ["id"] = SlotsRoomId, ["type"] = p.GetString("gameType", "CASINO_SLOTS"), ["theme"] = SlotsTheme } };
                    client.Send(SfxMessages.XtJson("RoomList", -1, new JsonObject { ["rooms"] = rooms }));
                    break;
                case "JoinCasinoRoom":
                    client.roomId = roomId;
                    client.Send(SfxMessages.XtJson("JoinCasinoRoom", roomId, new JsonObject { ["status"] = "success" }));
                    break;
                case "CasinoSlotsJoinGame":
                    client.Send(SfxMessages.XtJson("CasinoSlotsJoinGame", roomId, new JsonObject
                    {
                        ["status"] = "success",
                        ["gameId"] = SlotsGameId(client.player, roomId),
                        ["currentMachine"] = p.GetString("themeName", SlotsTheme),
                        ["smartBet"] = Web.AjaxService.SlotsBets[0]
                    }));
                    break;
                case "CasinoSlotsSpin":
                    JsonObject spin = Spin(client.player, p.GetString("gameId"), p.GetLong("bet"));
                    if ((string)spin["status"] == "error")
                    {
                        // The client took the bet off the chips it knew of; it is told the chips
                        // the server has.
                        SendPoints(client.player);
                    }
                    client.Send(SfxMessages.XtJson("CasinoSlotsSpin", roomId, spin));
                    break;
                default:
                    ServerLog.Line("sfx", "{0}: casino command {1} is not answered", client.name, request.command);
                    break;
            }
        }

        private static string SlotsGameId(Player player, int roomId)
        {
            return player.zid + "/" + roomId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Three reels stop at random; three alike pay 10 times the bet on pay line 0, the first
        /// two alike twice the bet. A bet above the player's chips is refused.
        /// </summary>
        private static JsonObject Spin(Player player, string gameId, long bet)
        {
            if (bet <= 0 || bet > player.chips)
            {
                // A refusal carries the spin's fields as a spin does (the client reads them
                // whatever the status), with no reels turned and nothing paid.
                return new JsonObject
                {
                    ["status"] = "error",
                    ["errorCode"] = 1,
                    ["message"] = "Not enough chips for this bet.",
                    ["gameId"] = gameId,
                    ["bet"] = bet,
                    ["mode"] = "NORMAL",
                    ["spinsLeft"] = -1,
                    ["spin"] = new JsonObject { ["reels"] = new JsonArray(), ["spinPayout"] = 0, ["ruleResults"] = new JsonArray() }
                };
            }
            int[] stops = new int[3];
            JsonArray reels = new JsonArray();
            JsonArray symbols = new JsonArray();
            for (int i = 0; i < stops.Length; i++)
            {
                stops[i] = GameState.instance.random.Next(ReelStops);
                reels.Add(new JsonObject { ["position"] = stops[i], ["isLocked"] = "false" });
                symbols.Add(new JsonObject { ["symbolName"] = "S" + stops[i].ToString(CultureInfo.InvariantCulture), ["reelIndex"] = i, ["position"] = stops[i] });
            }
            long payout = stops[0] == stops[1] ? (stops[1] == stops[2] ? bet * 10 : bet * 2) : 0;
            player.chips += payout - bet;
            JsonArray results = new JsonArray();
            if (payout > 0)
            {
                results.Add(new JsonObject
                {
                    ["resultType"] = "payout",
                    ["payout"] = payout,
                    ["match"] = new JsonObject { ["type"] = "line", ["lineId"] = 0, ["symbolId"] = "S" + stops[0].ToString(CultureInfo.InvariantCulture), ["symbols"] = symbols }
                });
            }
            return new JsonObject
            {
                ["status"] = "success",
                ["gameId"] = gameId,
                ["bet"] = bet,
                ["mode"] = "NORMAL",
                ["spinsLeft"] = -1,
                ["spin"] = new JsonObject { ["reels"] = reels, ["spinPayout"] = payout, ["winState"] = payout > 0 ? "win" : string.Empty, ["ruleResults"] = results }
            };
        }
    }
}
