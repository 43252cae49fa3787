// Stands in for the EP commands besides the logins and the server list: the table list, chip
// gifts (ZMC_*), the lucky bonus slot (SLOTS_*), the daily drip, notification opt-ins, device
// tokens and local notifications, and the commands whose answer the client only checks for
// success (social pushes, guest settings, unban, warnings).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    public partial class EpService
    {
        public const long ChipGiftAmount = 1000;
        public const long FreeSpinChips = 2500;
        public const int FreeSpinHours = 4;
        public const long PaidSpinGold = 5;
        public const long DailyDripChips = 5000;

        private void RegisterOtherCommands()
        {
            commands["TABLELIST"] = TableList;
            commands["INVITE_PN"] = TableInvite;
            commands["ZMC_LIST"] = ChipGiftList;
            commands["ZMC_ACCEPT"] = ChipGiftAccept;
            commands["ZMC_ACCEPT_ALL"] = request => ChipGiftAcceptMany(request, false);
            commands["ZMC_ACCEPT_AND_SEND_ALL"] = request => ChipGiftAcceptMany(request, true);
            commands["ZMC_IGNORE"] = ChipGiftIgnore;
            commands["ZMC_SEND"] = request => ChipGiftSend(request, IdList(request.Get("to_id_list", "[]")));
            commands["ZMC_SEND_ALL"] = request => ChipGiftSend(request, null);
            commands["LIST_CHIP_GIFT_SEND"] = ChipGiftSentList;
            commands["SLOTS_FREE_ELIGIBLE"] = FreeSpinEligible;
            commands["SLOTS_FREE_CLAIM"] = request => Spin(request, false);
            commands["SLOTS_PAID_CLAIM"] = request => Spin(request, true);
            commands["DAILYDRIP_CLAIM"] = DailyDripClaim;
            commands["GET_OPT_IN"] = GetOptIns;
            commands["SET_OPT_IN"] = SetOptIns;
            commands["LOCAL_NOTIF"] = LocalNotifTemplates;
            foreach (string acknowledged in new[] { "SET_DEVICE_TOKEN", "SET_WPNS_DEVICE_TOKEN", "SEND_SOCIAL_PN", "GUEST_SET_OPT", "ABUSE_UNBAN", "WARNING_ACKNOWLEDGEMENT" })
            {
                commands[acknowledged] = request => new JsonObject { ["ok"] = true };
            }
        }

        private static Player RequirePlayer(WebRequest request)
        {
            Player player = request.FindPlayer();
            if (player == null)
            {
                throw new EpError("Not logged in");
            }
            return player;
        }

        /// <summary>
        /// Stakes by table type as TableListFeature reads them: size (players), buyIn, smBlind,
        /// bgBlind and, for tournaments, fee.
        /// </summary>
        private JsonNode TableList(WebRequest request)
        {
            JsonArray holdem = new JsonArray();
            JsonArray jump = new JsonArray();
            foreach (long bigBlind in new long[] { 100, 200, 1000, 5000, 20000 })
            {
                holdem.Add(new JsonObject { ["size"] = 9, ["buyIn"] = bigBlind * 20, ["smBlind"] = bigBlind / 2, ["bgBlind"] = bigBlind });
                holdem.Add(new JsonObject { ["size"] = 5, ["buyIn"] = bigBlind * 20, ["smBlind"] = bigBlind / 2, ["bgBlind"] = bigBlind });
                jump.Add(new JsonObject { ["size"] = 6, ["buyIn"] = bigBlind * 20, ["smBlind"] = bigBlind / 2, ["bgBlind"] = bigBlind });
            }
            JsonArray sitngo = new JsonArray();
            JsonArray shootout = new JsonArray();
            foreach (long buyIn in new long[] { 1000, 10000, 100000 })
            {
                sitngo.Add(new JsonObject { ["size"] = 6, ["buyIn"] = buyIn, ["fee"] = buyIn / 10, ["smBlind"] = 10, ["bgBlind"] = 20 });
                shootout.Add(new JsonObject { ["size"] = 6, ["buyIn"] = buyIn, ["fee"] = buyIn / 10, ["smBlind"] = 10, ["bgBlind"] = 20 });
            }
            sitngo.Add(new JsonObject { ["size"] = AjaxService.CompetitionEventPlayers, ["buyIn"] = AjaxService.CompetitionEventBuyIn, ["fee"] = 0, ["smBlind"] = AjaxService.CompetitionEventSmallBlind, ["bgBlind"] = AjaxService.CompetitionEventBigBlind });
            return new JsonObject { ["holdem"] = holdem, ["normal"] = holdem.DeepClone(), ["jump"] = jump, ["unifiedJump"] = jump.DeepClone(), ["sitngo"] = sitngo, ["shootout"] = shootout };
        }

        #region Chip gifts

        private static List<string> IdList(string json)
        {
            JsonNode parsed = Json.Parse(json);
            if (parsed is JsonObject giftToSender)
            {
                // ZMC_ACCEPT_AND_SEND_ALL names its gifts as the keys of {gift id: sender zid}.
                return giftToSender.Select(pair => pair.Key).ToList();
            }
            JsonArray ids = parsed as JsonArray;
            if (ids == null)
            {
                return new List<string>(json.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            }
            return ids.Where(n => n != null).Select(n => n.GetValueKind() == System.Text.Json.JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString()).ToList();
        }

        /// <summary>
        /// res is the list of gifts waiting: {id, sender, chips}.
        /// </summary>
        private JsonNode ChipGiftList(WebRequest request)
        {
            Player player = RequirePlayer(request);
            JsonArray gifts = new JsonArray();
            foreach (ChipGift gift in player.giftsReceived)
            {
                gifts.Add(new JsonObject { ["id"] = Text(gift.id), ["sender"] = gift.fromZid, ["chips"] = gift.amount });
            }
            return gifts;
        }

        private JsonObject Accept(Player player, ChipGift gift)
        {
            player.giftsReceived.Remove(gift);
            // No pointsUpdate: the client adds the accepted chips itself (ChipGifts).
            player.chips += gift.amount;
            return new JsonObject { ["chips"] = gift.amount, ["event_id"] = Text(gift.id), ["message"] = "Gift collected" };
        }

        private JsonNode ChipGiftAccept(WebRequest request)
        {
            Player player = RequirePlayer(request);
            string id = request.Get("id", string.Empty);
            ChipGift gift = player.giftsReceived.FirstOrDefault(g => Text(g.id) == id);
            if (gift == null)
            {
                throw new EpError("No such gift");
            }
            return Accept(player, gift);
        }

        /// <summary>
        /// res has one entry per accepted gift, by gift id; with send, each sender gets a gift back.
        /// </summary>
        private JsonNode ChipGiftAcceptMany(WebRequest request, bool sendBack)
        {
            Player player = RequirePlayer(request);
            List<string> ids = IdList(request.Get("ids", "[]"));
            JsonObject result = new JsonObject();
            foreach (ChipGift gift in player.giftsReceived.Where(g => ids.Count == 0 || ids.Contains(Text(g.id))).ToList())
            {
                result[Text(gift.id)] = Accept(player, gift);
                if (sendBack)
                {
                    GiveGift(player, GameState.instance.FindPlayer(gift.fromZid));
                }
            }
            return result;
        }

        private JsonNode ChipGiftIgnore(WebRequest request)
        {
            Player player = RequirePlayer(request);
            string id = request.Get("id", string.Empty);
            player.giftsReceived.RemoveAll(g => Text(g.id) == id);
            return new JsonObject { ["event_id"] = id };
        }

        /// <summary>
        /// Sends a gift to each named player (or to every buddy); fids beside res lists those that
        /// got one.
        /// </summary>
        private JsonNode ChipGiftSend(WebRequest request, List<string> ids)
        {
            Player player = RequirePlayer(request);
            List<string> targets = ids ?? player.buddies.ToList();
            JsonArray sent = new JsonArray();
            foreach (string id in targets)
            {
                Player to = GameState.instance.FindPlayer(id) ?? GameState.instance.FindPlayerBy(p => p.uidText == id);
                if (to != null && to != player && !player.giftsSentToday.Contains(to.zid) && GiveGift(player, to))
                {
                    sent.Add(id);
                }
            }
            return new JsonObject { ["sent"] = sent.Count, [PayloadKey] = new JsonObject { ["fids"] = sent } };
        }

        private static bool GiveGift(Player from, Player to)
        {
            if (to == null)
            {
                return false;
            }
            from.giftsSentToday.Add(to.zid);
            to.giftsReceived.Add(new ChipGift { id = GameState.instance.NewGiftId(), fromZid = from.zid, amount = ChipGiftAmount });
            return true;
        }

        /// <summary>
        /// res lists the players already sent a gift today: {uid}.
        /// </summary>
        private JsonNode ChipGiftSentList(WebRequest request)
        {
            Player player = RequirePlayer(request);
            JsonArray sent = new JsonArray();
            foreach (string zid in player.giftsSentToday)
            {
                Player to = GameState.instance.FindPlayer(zid);
                if (to != null)
                {
                    sent.Add(new JsonObject { ["uid"] = to.uidText });
                }
            }
            return sent;
        }

        #endregion

        #region Lucky bonus and daily drip

        private JsonNode FreeSpinEligible(WebRequest request)
        {
            Player player = RequirePlayer(request);
            return new JsonObject
            {
                ["eligible"] = DateTime.UtcNow >= player.nextFreeSpin,
                ["total_lucky_bonus_spins"] = 0,
                ["multiplier"] = player.level,
                ["next_eligible_time"] = NextSpinSeconds(player)
            };
        }

        private static long NextSpinSeconds(Player player)
        {
            return Math.Max(0, (long)(player.nextFreeSpin - DateTime.UtcNow).TotalSeconds);
        }

        /// <summary>
        /// A free spin (every few hours) or a paid one (gold): three reel symbols (by name, "0" to "5")
        /// and the chips.
        /// </summary>
        private JsonNode Spin(WebRequest request, bool paid)
        {
            Player player = RequirePlayer(request);
            long stake;
            stake = long.TryParse(request.Get("goldAmount"), NumberStyles.Integer, CultureInfo.InvariantCulture, out stake) && stake > 0 ? stake : PaidSpinGold;
            if (paid)
            {
                if (player.gold < stake)
                {
                    throw new EpError("Not enough gold");
                }
                player.gold -= stake;
            }
            else if (DateTime.UtcNow < player.nextFreeSpin)
            {
                throw new EpError("Not eligible yet");
            }
            else
            {
                player.nextFreeSpin = DateTime.UtcNow.AddHours(FreeSpinHours);
            }
            int multiplier = Math.Max(1, player.level);
            long granted = FreeSpinChips * (paid ? 2 * stake : 1) * multiplier;
            player.chips += granted;
            Random random = GameState.instance.random;
            JsonArray combos = new JsonArray();
            for (int i = 0; i < 3; i++)
            {
                combos.Add(random.Next(0, 6).ToString(CultureInfo.InvariantCulture));
            }
            Sfx.SfxServer server = Sfx.SfxServer.instance;
            if (server != null)
            {
                server.SendPoints(player);
            }
            return new JsonObject
            {
                ["total_chip"] = player.chips,
                ["total_gold"] = Text(player.gold),
                ["chip_granted"] = granted,
                ["next_eligible_time"] = NextSpinSeconds(player),
                ["actual_multiplier"] = multiplier,
                ["combos"] = combos,
                ["total_lucky_bonus_spins"] = 1
            };
        }

        private JsonNode DailyDripClaim(WebRequest request)
        {
            Player player = RequirePlayer(request);
            bool awarded = !player.dailyDripClaimed;
            if (awarded)
            {
                player.dailyDripClaimed = true;
                player.chips += DailyDripChips;
            }
            return DailyDripData(player, awarded);
        }

        #endregion

        #region Notification opt-ins

        private JsonNode GetOptIns(WebRequest request)
        {
            Player player = RequirePlayer(request);
            JsonArray optIns = new JsonArray();
            if (player.notificationOptIns.Count == 0)
            {
                // A player who never chose is opted in to every kind of notification.
                foreach (int id in new[] { 1, 2, 6, 8, 16, 32, 64, 128 })
                {
                    optIns.Add(id);
                }
            }
            foreach (KeyValuePair<string, int> entry in player.notificationOptIns)
            {
                int id;
                if (entry.Value != 0 && int.TryParse(entry.Key, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                {
                    optIns.Add(id);
                }
            }
            return new JsonObject { ["optins"] = optIns };
        }

        private JsonNode SetOptIns(WebRequest request)
        {
            Player player = RequirePlayer(request);
            foreach (string id in request.Get("opt_in", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                player.notificationOptIns[id.Trim()] = 1;
            }
            foreach (string id in request.Get("opt_out", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                player.notificationOptIns[id.Trim()] = 0;
            }
            return GetOptIns(request);
        }

        #endregion

        private static string Text(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
