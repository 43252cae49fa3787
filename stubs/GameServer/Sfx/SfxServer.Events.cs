// Stands in for the SmartFox server's tournament extensions of the events group: where the
// player stands in each shootout (getUserShootoutState -> userShootoutState,
// getUserShootoutStates -> userShootoutStates) and a skip of rounds paid with gold
// (buyRoundSkipping), from the shootouts of the AJAX stand-in
// (AjaxService.ShootoutIds) and the player's rounds (EventsPlayer); a multi-table tournament's
// seating and state for a player it seats (seatingArrangementsUpdated, mttStateUpdate) and its
// state again when its blinds rise; the popups pushed after a login (umtPopup), with the
// league status update of an instant promotion (leaguesV2UserUpdate).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer.Web;

namespace GameServer.Sfx
{
    public partial class SfxServer
    {
        /// <summary>
        /// Answers the shootout state commands; false for other commands.
        /// </summary>
        private bool HandleEventsExtension(SfxClient client, SfxRequest request)
        {
            switch (request.command)
            {
                case "getUserShootoutState":
                    int id = (int)request.parameters.GetLong("shootout_id", AjaxService.ShootoutIds[0]);
                    client.Send(SfxMessages.XtString("userShootoutState", client.roomId, ShootoutState(client.player, id)));
                    return true;
                case "getUserShootoutStates":
                    JsonArray states = new JsonArray();
                    foreach (int shootoutId in AjaxService.ShootoutIds)
                    {
                        states.Add(ShootoutState(client.player, shootoutId));
                    }
                    client.Send(SfxMessages.XtString("userShootoutStates", client.roomId, states));
                    return true;
                case "buyRoundSkipping":
                    BuyRoundSkipping(client, (int)request.parameters.GetLong("shootoutId", AjaxService.ShootoutIds[0]), (int)request.parameters.GetLong("round", 1));
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A skip to round 2 or 3 of a shootout costs that round's gold (AjaxService.ShootoutSkipGold):
        /// paid, the player's round becomes it and the new state is sent; without the gold the
        /// answer is buyRoundSkippingTooExpensive with the price and the player's gold.
        /// </summary>
        private void BuyRoundSkipping(SfxClient client, int shootoutId, int round)
        {
            Player player = client.player;
            int price = round >= 2 && round <= 3 ? AjaxService.ShootoutSkipGold[round - 2] : int.MaxValue;
            if (System.Array.IndexOf(AjaxService.ShootoutIds, shootoutId) < 0 || price > player.gold)
            {
                client.Send(SfxMessages.XtString("buyRoundSkippingTooExpensive", client.roomId, price == int.MaxValue ? 0 : price, player.gold));
                return;
            }
            player.gold -= price;
            AjaxService.EventsOf(player).shootoutRounds[shootoutId] = round;
            client.Send(SfxMessages.XtString("userShootoutState", client.roomId, ShootoutState(player, shootoutId)));
        }

        /// <summary>
        /// The seats of the multi-table tournament's table (the one the stand-in runs) are
        /// balanced, shown for MttBalancedMilliseconds, and the tournament is in progress: the
        /// players left, the player's rank by stack, the average and leading stacks and the next
        /// big blind with the seconds until it.
        /// </summary>
        public void SendMttState(SfxClient client, Room room)
        {
            client.Send(SfxMessages.XtString("seatingArrangementsUpdated", room.id, MttBalancedMilliseconds));
            SendMttStateUpdate(client, room);
        }

        /// <summary>
        /// The tournament's state alone (mttStateUpdate, as SendMttState sends it), for a player
        /// already seated: the tables send it again when the blinds rise, so the next blinds move on.
        /// </summary>
        public void SendMttStateUpdate(SfxClient client, Room room)
        {
            Seat[] seated = room.seats.Where(s => !s.isEmpty).ToArray();
            Seat own = seated.FirstOrDefault(s => s.zid == client.player.zid);
            long total = seated.Sum(s => s.stack);
            client.Send(SfxMessages.XtString("mttStateUpdate", room.id, new JsonObject
            {
                ["mtt"] = new JsonObject
                {
                    ["s"] = "inProgress",
                    ["st"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    ["p"] = seated.Length,
                    ["r"] = own == null ? -1 : 1 + seated.Count(s => s.stack > own.stack),
                    ["a"] = seated.Length == 0 ? 0 : total / seated.Length,
                    ["l"] = seated.Length == 0 ? 0 : seated.Max(s => s.stack)
                },
                ["tournament"] = new JsonObject { ["n"] = room.bigBlind * 2, ["t"] = MttBlindSeconds }
            }));
        }

        /// <summary>
        /// The popups of GameState.messagingPopups the player has not had yet, pushed as umtPopup
        /// after the login, one every MessagingPopupDelayMilliseconds (the League Center's once its
        /// boards went out that long before, so that its feature takes them and the update): the
        /// generic popups name their feature (whose configuration the AJAX stand-in answers), the
        /// messaging popup carries its texts and a button to the Sit &amp; Go selector, the "enjoying
        /// the game?" popup the id of the rate-the-app popup its "yes" opens, the League Center's
        /// instant promotion and week's end the tier change they make (none for a player they
        /// don't apply to), the popups of AjaxService.FillPushedPopup their values and payload
        /// (an entry's ":variant" is not part of its prefab name). Each waits behind the popup
        /// showing.
        /// </summary>
        public void SendMessagingPopups(SfxClient client)
        {
            Player player = client.player;
            List<string> popups = GameState.instance.messagingPopups.Where(p => player.messagingPopupsPushed.Add(p)).ToList();
            for (int i = 0; i < popups.Count; i++)
            {
                string prefab = popups[i];
                Action push = null;
                push = () =>
                {
                    JsonObject popup = new JsonObject
                    {
                        ["id"] = MessagingPopupIds + GameState.instance.messagingPopups.IndexOf(prefab),
                        ["triggerId"] = 1,
                        ["prefabName"] = AjaxService.PushedPopupPrefab(prefab),
                        ["hasXOut"] = true,
                        ["wait"] = "Wait",
                        ["storePreference"] = "Store"
                    };
                    if (prefab == "InstantPromotionPopup" || prefab == "EOWRolloverPopup")
                    {
                        DateTime? boards = AjaxService.EventsOf(player).leagueBoardsServed;
                        if (boards == null || DateTime.UtcNow < boards.Value.AddMilliseconds(MessagingPopupDelayMilliseconds))
                        {
                            After(MessagingPopupDelayMilliseconds, push);
                            return;
                        }
                        JsonObject payload;
                        long score;
                        lock (GameState.instance.sync)
                        {
                            payload = prefab == "InstantPromotionPopup" ? AjaxService.LeagueInstantPromotion(player) : AjaxService.LeagueWeekRollover(player);
                            score = AjaxService.EventsOf(player).leagueScore;
                        }
                        if (payload == null)
                        {
                            return;
                        }
                        if (prefab == "InstantPromotionPopup")
                        {
                            SendLeagueInstantPromotion(client, score, payload);
                        }
                        popup["payload"] = payload;
                        popup["values"] = new JsonObject { ["okTxt"] = "Continue" };
                    }
                    else if (prefab == "MessagingPopup")
                    {
                        popup["values"] = new JsonObject
                        {
                            ["titleTxt"] = "Sit & Go week",
                            ["bodyTxt"] = "Six players, one table, and the winner takes the pot.",
                            ["okTxt"] = "Choose a Sit & Go",
                            ["okAct"] = "goToDestination",
                            ["okDest"] = "SitNGoTableSelector"
                        };
                    }
                    else if (prefab == "EnjoyPokerPopup")
                    {
                        popup["payload"] = new JsonObject { ["rateAppPopupId"] = RateAppPopupId };
                    }
                    else if (!AjaxService.FillPushedPopup(prefab, popup))
                    {
                        popup["payload"] = new JsonObject { ["feature"] = prefab == "PlayerLoveWeekPopup" ? AjaxService.PlayerLoveWeekFeature : AjaxService.WelcomeChipsFeature };
                    }
                    client.Send(SfxMessages.XtJson("umtPopup", client.roomId, new JsonObject { ["popup"] = popup }));
                };
                After(MessagingPopupDelayMilliseconds * (i + 1), push);
            }
        }

        /// <summary>
        /// The player's league status update (leaguesV2UserUpdate, its data object in field 4 as
        /// LeaguesV2UserUpdate reads it) for a move up a tier at once: the week's score (s), the
        /// new tier (t), no rollover (r), the instant promotion (p) and whether that tier is the
        /// top one (tt).
        /// </summary>
        private static void SendLeagueInstantPromotion(SfxClient client, long score, JsonObject promotion)
        {
            client.Send(SfxMessages.XtString("leaguesV2UserUpdate", client.roomId, new JsonObject
            {
                ["s"] = score,
                ["t"] = (int)promotion["tier"],
                ["r"] = false,
                ["p"] = true,
                ["tt"] = (bool)promotion["topTier"]
            }));
        }

        public const int MessagingPopupDelayMilliseconds = 2000;
        public const int MessagingPopupIds = 40;
        /// <summary>The id of the rate-the-app popup that EnjoyPokerPopup's "yes" opens.</summary>
        public const int RateAppPopupId = 39;
        public const int MttBalancedMilliseconds = 2500;
        public const int MttBlindSeconds = 300;

        /// <summary>
        /// A state as ShootoutUserState reads it: shootout_id, round (from 1) and playing (seated
        /// at a shootout table now).
        /// </summary>
        private JsonObject ShootoutState(Player player, int shootoutId)
        {
            Room room = GameState.instance.GetRoom(player.roomId);
            return new JsonObject
            {
                ["shootout_id"] = shootoutId,
                ["round"] = AjaxService.EventsOf(player).ShootoutRound(shootoutId),
                ["playing"] = room != null && room.tableType == "shootout"
            };
        }
    }
}
