// Stands in for the SmartFox server's extensions ("texasLogin" in the lobby, "gameRoom" at a
// table): the xt requests of the client and their answers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer.Sfx
{
    public partial class SfxServer
    {
        private void HandleExtension(SfxClient client, SfxRequest request)
        {
            if (client.player == null)
            {
                ServerLog.Line("sfx", "{0}: {1} before login is not answered", client.name, request.command);
                return;
            }
            if (client.zone == CasinoZone)
            {
                HandleCasinoExtension(client, request);
                return;
            }
            Room room = GameState.instance.GetRoom(client.roomId);
            TableGame game = room == null ? null : room.game;
            SfxData p = request.parameters;
            switch (request.command)
            {
                case "getUserInfo":
                    SendUserInfo(client);
                    break;
                case "findRoom":
                    FindRoom(client, p);
                    break;
                case "superJoin":
                    SuperJoin(client, (int)p.GetLong("roomId", GameState.LobbyRoomId));
                    break;
                case "hyperJoin":
                    HyperJoin(client, (int)p.GetLong("server", Web.EpService.HoldemServerId), (int)p.GetLong("room", -1));
                    break;
                case "hyperFindMttRoom2":
                    FindRoom(client, new SfxData().Add("type", "mtt").Add("maxPlayers", 9L).Add("smallBlind", 50L).Add("bigBlind", 100L));
                    break;
                case "heartBeat":
                    // The client's heartBeat, sent after the request's delay, asks for the next one.
                    client.player.heartbeatReplies.Add(p.GetString("id", string.Empty));
                    RequestHeartbeat(client);
                    break;
                case "clientHeartbeat":
                    client.Send(SfxMessages.XtString("clientHeartbeat", client.roomId, new SfxData()
                        .Add("i", p.GetLong("i"))
                        .Add("t", p.GetLong("t"))
                        .Add("p", Math.Max(0, p.GetLong("l")))));
                    break;
                case "sit":
                case "standUp":
                case "call":
                case "fold":
                case "raise":
                case "tipTheDealer":
                    if (game == null)
                    {
                        ServerLog.Line("sfx", "{0}: {1} outside a table is not answered", client.name, request.command);
                        return;
                    }
                    game.Handle(client, request.command, p);
                    break;
                case "rakeDisable":
                    ServerLog.Line("sfx", "{0}: rake disabled", client.name);
                    break;
                default:
                    if (!HandleTablePlayExtension(client, request) && !HandleEventsExtension(client, request)) HandleSocialExtension(client, request);
                    break;
            }
        }

        /// <summary>
        /// userInfo as UserInfo reads it: level, xp, xpLevelEnd, casino_gold, rake settings and the
        /// next unlock levels, as JSON in the first data piece.
        /// </summary>
        public void SendUserInfo(SfxClient client)
        {
            Player player = client.player;
            client.Send(SfxMessages.XtString("userInfo", client.roomId, new SfxData()
                .Add("level", player.level)
                .Add("xp", player.xp)
                .Add("xpLevelEnd", XpForLevel(player.level + 1))
                .Add("casino_gold", player.gold)
                .Add("rake", false)
                .Add("rakeMaxMultiplier", 0)
                .Add("rakePercentage", 0)
                .Add("nextAchievementUnlock", player.level + 1)
                .Add("nextGiftUnlock", player.level + 2)
                .Add("nextRoomUnlock", player.level + 3)));
        }

        public static long XpForLevel(int level)
        {
            return 100L * level * level;
        }

        /// <summary>
        /// findRoom answers a room of the kind asked for as the 23 comma-separated fields FindRoom
        /// reads (name, id, users, max users, players, blinds, game type, entry and host fee, max
        /// buy-in, max players, prize shares, ..., min buy-in, ..., room type id).
        /// </summary>
        private void FindRoom(SfxClient client, SfxData p)
        {
            string type = p.GetString("type", "holdem");
            long buyIn = type == "shootout" ? Web.AjaxService.ShootoutBuyIn((int)p.GetLong("shootoutId")) : p.GetLong("buyIn");
            if ((type == "sitngo" || type == "shootout") && buyIn > client.player.chips)
            {
                client.Send(SfxMessages.XtXml("findRoomFailure", client.roomId, new SfxData().Add("error", "findtable.failed.insufficientChips")));
                return;
            }
            int? round = p.Get("round") == null ? (int?)null : (int)p.GetLong("round");
            Room room = GameState.instance.FindOrCreateTable(type, (int)p.GetLong("maxPlayers"), p.GetLong("smallBlind"), p.GetLong("bigBlind"), p.GetString("speed"), buyIn, round, client.roomId);
            string[] fields = new string[]
            {
                room.name.Replace(",", " "),
                Text(room.id),
                Text(ClientsInRoomCount(room.id)),
                Text(room.maxPlayers + 20),
                Text(room.seatedCount),
                Text(room.smallBlind),
                Text(room.bigBlind),
                room.gameType,
                Text(room.entryFee),
                "0",
                Text(room.maxBuyIn),
                Text(room.maxPlayers),
                room.entryFee > 0 ? "50/30/20" : "100",
                room.entryFee > 0 ? "1" : "0",
                "Public",
                room.speed,
                room.tableType,
                room.tableType,
                room.game.isHandInProgress ? "1" : "0",
                Text(room.turnTimeoutSeconds),
                Text(room.minBuyIn),
                "0",
                Text(RoomTypeId(room.tableType))
            };
            client.Send(SfxMessages.XtXml("findRoom", client.roomId, new SfxData().Add("rooms", new List<object> { string.Join(",", fields) })));
        }

        private static int RoomTypeId(string tableType)
        {
            switch (tableType)
            {
                case "jump":
                    return 1;
                case "sitngo":
                    return 2;
                case "shootout":
                    return 3;
                case "mtt":
                    return 4;
                default:
                    return 0;
            }
        }

        private int ClientsInRoomCount(int roomId)
        {
            int count = 0;
            foreach (SfxClient member in ClientsInRoom(roomId))
            {
                count++;
            }
            return count;
        }

        private void SuperJoin(SfxClient client, int roomId)
        {
            Room room = GameState.instance.GetRoom(roomId);
            if (room == null)
            {
                client.Send(SfxMessages.Sys("joinKO", client.roomId, "<error msg='findtable.failed.body' />"));
                return;
            }
            Join(client, room);
        }

        /// <summary>
        /// hyperJoin names the table to go to: server, room, room type, signature, timestamp. A room
        /// that is gone is refused with joinKO.
        /// </summary>
        private void HyperJoin(SfxClient client, int serverId, int roomId)
        {
            Room room = GameState.instance.GetRoom(roomId);
            if (room == null || room.isLobby)
            {
                client.Send(SfxMessages.Sys("joinKO", client.roomId, "<error msg='findtable.failed.body' />"));
                return;
            }
            client.Send(SfxMessages.XtString("hyperJoin", client.roomId, serverId, room.id, RoomTypeId(room.tableType), RejoinPass(client.player, room.id), AjaxNow()));
        }

        /// <summary>
        /// pointsUpdate: the player's chips off the table.
        /// </summary>
        public void SendPoints(Player player)
        {
            SfxClient client = FindClient(player);
            if (client != null)
            {
                client.Send(SfxMessages.XtString("pointsUpdate", client.roomId, player.chips));
            }
        }

        private static string Text(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
