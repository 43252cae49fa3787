// Stands in for the AJAX actions of the competition events (CompetitionEvents_V2_Get_*): the event
// the stand-in runs (a heads-up Sit & Go duel of this week, or a shootout whose later rounds the
// player can skip to for gold; its lobby card and the tables it is played at), a player's mastery level in it and the event's leaderboard, both from the mastery
// points the players hold (EventsPlayer.competitionPoints, earned by winning at the event's tables), and its rules; the lobby card's picture
// in the image folder. The Hold'em card's introduction (FTUE key holdemCard), after which the lobby
// shows the event, counts as seen once the player has played a hand at a Hold'em table.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    public partial class AjaxService
    {
        /// <summary>
        /// The event: its id, the duel's seats, buy-in (a sit and go stake with no fee in the
        /// table list) and blinds, and the lobby card's picture (in the image folder).
        /// </summary>
        public const int CompetitionEventId = 1;
        public const int CompetitionEventPlayers = 2;
        public const long CompetitionEventBuyIn = 1000;
        public const long CompetitionEventSmallBlind = 10;
        public const long CompetitionEventBigBlind = 20;
        public const string CompetitionEventCardImage = "events/competition_card.png";
        public const string HoldemCardFtueKey = "holdemCard";
        public const long CompetitionPointsPerWin = 50;

        /// <summary>
        /// A blank 1x1 PNG, as missing art is.
        /// </summary>
        public static readonly byte[] BlankPicture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");

        /// <summary>
        /// The pictures the image folder serves, by path below it (blank).
        /// </summary>
        public static readonly Dictionary<string, byte[]> Images = new Dictionary<string, byte[]>
        {
            [CompetitionEventCardImage] = BlankPicture
        };

        /// <summary>
        /// A hand dealt to the player at a Hold'em table has ended: the Hold'em card's introduction
        /// is done.
        /// </summary>
        public static void HandPlayed(Player player, Room room)
        {
            if (player != null && room.tableType == "holdem")
            {
                player.ftueSeen[HoldemCardFtueKey] = true;
            }
        }

        /// <summary>
        /// A table of the week's event: a Sit & Go at the duel's stakes, or, when the event is the
        /// shootout (GameState.competitionEvent), a table of its shootout (the first of
        /// ShootoutIds, by its buy-in).
        /// </summary>
        public static bool IsCompetitionEventTable(Room room)
        {
            if (GameState.instance.competitionEvent == "Shootout")
            {
                return room.tableType == "shootout" && room.entryFee == ShootoutBuyIns[0];
            }
            return room.tableType == "sitngo" && room.maxPlayers == CompetitionEventPlayers && room.entryFee == CompetitionEventBuyIn;
        }

        /// <summary>
        /// A player has won a tournament: at a shootout's table they go on to its next round (after
        /// round 3, round 1 again); at the event's tables the event's mastery points grow
        /// by CompetitionPointsPerWin ("Win heads-up duels to earn mastery points"). True when
        /// they reach a new level.
        /// </summary>
        public static bool TournamentWon(Player player, Room room)
        {
            if (room.tableType == "shootout" && room.round.HasValue)
            {
                EventsOf(player).shootoutRounds[ShootoutIds[Math.Max(0, Array.IndexOf(ShootoutBuyIns, room.entryFee))]] = room.round.Value % 3 + 1;
            }
            if (!IsCompetitionEventTable(room))
            {
                return false;
            }
            long held = CompetitionPointsOf(player);
            EventsOf(player).competitionPoints[CompetitionEventId] = held + CompetitionPointsPerWin;
            return (held + CompetitionPointsPerWin) / CompetitionPointsPerLevel > held / CompetitionPointsPerLevel;
        }

        /// <summary>
        /// The player's event points (0 before any).
        /// </summary>
        public static long CompetitionPointsOf(Player player)
        {
            long held;
            EventsOf(player).competitionPoints.TryGetValue(CompetitionEventId, out held);
            return held;
        }

        private void RegisterCompetitionEventActions()
        {
            // The event's config (ec 0, cd): type, id, stat name, card prefab and destination
            // popup, card picture, its outro at the tables (ho), this week as its time, the card's and popup's texts, and the
            // table with the texts of the popup's table row; or the shootout event
            // (GameState.competitionEvent).
            On("CompetitionEvents_V2_Get_Config", call =>
            {
                Player player = call.RequirePlayer();
                long week = 7 * 24 * 3600;
                long start = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / week * week;
                if (GameState.instance.competitionEvent == "Shootout")
                {
                    return ShootoutEventConfig(player, start, start + week);
                }
                string buyIn = "$" + CompetitionEventBuyIn / 1000 + "K";
                string prize = "$" + CompetitionEventBuyIn * CompetitionEventPlayers / 1000 + "K";
                return new JsonObject
                {
                    ["ec"] = 0,
                    ["cd"] = new JsonObject
                    {
                        ["et"] = "SitNGo",
                        ["eid"] = CompetitionEventId,
                        ["si"] = "sng_duel",
                        ["lcp"] = "CompetitionEventsCard",
                        ["lcd"] = "CompetitionEventsMainPopup",
                        ["wtiu"] = GameState.instance.imageUrl + "/" + CompetitionEventCardImage,
                        ["en"] = "Duel Masters",
                        ["ed"] = "Win heads-up duels to earn mastery points and climb the levels.",
                        ["ho"] = true,
                        ["t"] = new JsonObject { ["st"] = start, ["et"] = start + week },
                        ["loc"] = new JsonObject
                        {
                            ["mt"] = "Duel Masters",
                            ["lc"] = new JsonObject
                            {
                                ["lct"] = "Duel Masters",
                                ["lcb"] = "Heads-up Sit & Go",
                                ["lcbt"] = "Buy-in " + buyIn,
                                ["lca"] = "Winner takes " + prize,
                                ["lce"] = "Event over",
                                ["lcs"] = "Blinds $" + CompetitionEventSmallBlind + "/$" + CompetitionEventBigBlind
                            }
                        },
                        ["ti"] = new JsonObject
                        {
                            ["b"] = CompetitionEventBuyIn,
                            ["p"] = CompetitionEventPlayers,
                            ["s"] = "fast",
                            ["et"] = "SitNGo",
                            ["pc"] = CompetitionEventPlayers + " players",
                            ["bil"] = "Buy-in",
                            ["bia"] = buyIn,
                            ["pl1"] = "Winner",
                            ["pa1"] = prize,
                            ["bb"] = "Play",
                            ["bcbl"] = "Buy chips"
                        }
                    }
                };
            });

            // The caller's mastery in the event (eid): level (one more per CompetitionPointsPerLevel
            // points, from 0), progress to the next (also as a ratio text, tnl, which the
            // leaderboard's own row shows), raw score, the level's texts, the gift of the level and
            // the top three players (with their level as a text, lt, for the event popup's rows).
            On("CompetitionEvents_V2_Get_ProgressData", call =>
            {
                Player caller = call.RequirePlayer();
                int eventId = (int)call.GetLong("eid", -1);
                List<KeyValuePair<Player, long>> ranked = CompetitionRanking(eventId);
                long points;
                EventsOf(caller).competitionPoints.TryGetValue(eventId, out points);
                JsonArray top = new JsonArray();
                for (int i = 0; i < Math.Min(3, ranked.Count); i++)
                {
                    JsonObject leader = CompetitionLeader(ranked[i], caller);
                    leader["lt"] = "Level " + ranked[i].Value / CompetitionPointsPerLevel;
                    top.Add(leader);
                }
                long level = points / CompetitionPointsPerLevel;
                return new JsonObject
                {
                    ["ec"] = 0,
                    ["pd"] = new JsonObject
                    {
                        ["lvl"] = level,
                        ["pr"] = points % CompetitionPointsPerLevel,
                        ["rs"] = points,
                        ["prm"] = CompetitionPointsPerLevel,
                        ["tnl"] = points % CompetitionPointsPerLevel + "/" + CompetitionPointsPerLevel,
                        ["lt"] = "Level " + level,
                        ["lb"] = points % CompetitionPointsPerLevel + " of " + CompetitionPointsPerLevel + " points to level " + (level + 1),
                        ["gi"] = level,
                        ["tiu"] = string.Empty,
                        ["ttp"] = top
                    }
                };
            });

            // The event's leaderboard (eid): the players with points in it, most first, each with
            // name, picture, mastery level, progress to the next level and whether it is the
            // caller (im); ec 0. The client ranks them by their place (r).
            On("CompetitionEvents_V2_Get_Leaderboard", call =>
            {
                Player caller = call.RequirePlayer();
                List<KeyValuePair<Player, long>> ranked = CompetitionRanking((int)call.GetLong("eid", -1));
                JsonArray board = new JsonArray();
                for (int i = 0; i < ranked.Count; i++)
                {
                    board.Add(CompetitionLeader(ranked[i], caller));
                }
                return new JsonObject { ["ec"] = 0, ["lb"] = board };
            });

            // The event's rules and prizes (ai: title, body).
            On("CompetitionEvents_V2_Get_AdditionalInfo", call =>
            {
                call.RequirePlayer();
                return new JsonObject
                {
                    ["ec"] = 0,
                    ["ai"] = new JsonObject
                    {
                        ["ait"] = "Rules & prizes",
                        ["aib"] = "Each duel is a Sit & Go of " + CompetitionEventPlayers + " players with a $" + CompetitionEventBuyIn + " buy-in. Every "
                            + CompetitionPointsPerLevel + " mastery points take you up a level; the winner of a duel takes the pot."
                    }
                };
            });
        }

        /// <summary>
        /// The shootout event (the week's event, CompetitionEventId): the first shootout of the
        /// stand-in (the first of ShootoutIds, the client's default shootout), played this week,
        /// with a row of the popup's table for each of its rounds as the player stands in it: a
        /// round passed is complete, the current one is played for the buy-in, and a later one
        /// can be skipped to for its gold (ShootoutSkipGold).
        /// </summary>
        private static JsonObject ShootoutEventConfig(Player player, long start, long end)
        {
            int shootoutId = ShootoutIds[0];
            long buyIn = ShootoutBuyIns[0];
            string buyInText = "$" + buyIn / 1000 + "K";
            int current = EventsOf(player).ShootoutRound(shootoutId);
            JsonArray rounds = new JsonArray();
            for (int round = 1; round <= 3; round++)
            {
                JsonObject row = new JsonObject
                {
                    ["b"] = buyIn,
                    ["et"] = "Shootout",
                    ["rnd"] = "Round " + round,
                    ["pc"] = "6 players",
                    ["bil"] = "Buy-in",
                    ["bia"] = buyInText,
                    ["pl1"] = round < 3 ? "Goes on" : "Winner",
                    ["pa1"] = round < 3 ? "Last one with chips" : "$" + buyIn * 100 / 1000 + "K"
                };
                if (round < current)
                {
                    row["irc"] = true;
                    row["cmpl"] = "Round complete";
                }
                else if (round == current)
                {
                    row["icr"] = true;
                    row["bb"] = "Play";
                    row["bcbl"] = "Buy chips";
                }
                else
                {
                    int cost = ShootoutSkipGold[round - 2];
                    row["rtst"] = round;
                    row["sc"] = cost;
                    row["skt"] = "Skip to round " + round;
                    row["skbl"] = "Skip for " + cost + " gold";
                    row["bgbl"] = "Buy gold";
                }
                rounds.Add(row);
            }
            return new JsonObject
            {
                ["ec"] = 0,
                ["cd"] = new JsonObject
                {
                    ["et"] = "Shootout",
                    ["eid"] = CompetitionEventId,
                    ["si"] = "shootout_event",
                    ["lcp"] = "CompetitionEventsCard",
                    ["lcd"] = "CompetitionEventsMainPopup",
                    ["wtiu"] = GameState.instance.imageUrl + "/" + CompetitionEventCardImage,
                    ["en"] = "Shootout Masters",
                    ["ed"] = "Beat the table in three rounds to earn mastery points.",
                    ["ho"] = true,
                    ["t"] = new JsonObject { ["st"] = start, ["et"] = end },
                    ["loc"] = new JsonObject
                    {
                        ["mt"] = "Shootout Masters",
                        ["lc"] = new JsonObject
                        {
                            ["lct"] = "Shootout Masters",
                            ["lcb"] = "Three-round Shootout",
                            ["lcbt"] = "Buy-in " + buyInText,
                            ["lca"] = "Winner takes $" + buyIn * 100 / 1000 + "K",
                            ["lce"] = "Event over",
                            ["lcs"] = "Skip rounds with gold"
                        }
                    },
                    ["ti"] = new JsonObject { ["b"] = buyIn, ["p"] = 6, ["s"] = "normal", ["et"] = "Shootout" },
                    ["tc"] = rounds
                }
            };
        }

        /// <summary>
        /// The players with points in the event, most first.
        /// </summary>
        private static List<KeyValuePair<Player, long>> CompetitionRanking(int eventId)
        {
            List<KeyValuePair<Player, long>> ranked = new List<KeyValuePair<Player, long>>();
            lock (GameState.instance.sync)
            {
                foreach (Player other in GameState.instance.playersByZid.Values)
                {
                    long points;
                    if (EventsOf(other).competitionPoints.TryGetValue(eventId, out points))
                    {
                        ranked.Add(new KeyValuePair<Player, long>(other, points));
                    }
                }
            }
            ranked.Sort((a, b) => b.Value.CompareTo(a.Value));
            return ranked;
        }

        /// <summary>
        /// A player of the leaderboard: name, picture, mastery level, progress to the next level (as
        /// numbers and as a ratio text) and whether it is the caller.
        /// </summary>
        private static JsonObject CompetitionLeader(KeyValuePair<Player, long> entry, Player caller)
        {
            long progress = entry.Value % CompetitionPointsPerLevel;
            long level = entry.Value / CompetitionPointsPerLevel;
            return new JsonObject
            {
                ["n"] = entry.Key.firstName,
                ["u"] = string.Empty,
                ["lvl"] = level,
                ["pr"] = progress,
                ["prm"] = CompetitionPointsPerLevel,
                ["tnl"] = progress + "/" + CompetitionPointsPerLevel,
                ["im"] = entry.Key == caller
            };
        }
    }
}
