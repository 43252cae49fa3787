// Stands in for the AJAX actions of the weekly leagues (LeaguesFeature: Leagues_GetConfig,
// Leagues_GetBucket, Leagues_V2_GetFriendsLB, Leagues_OptInOut, and the end-of-season
// sweepstakes' Leagues_SweepstakesOptInOut and Leagues_GetSweepstakesRules), of the League Center
// (LeagueCenterFeature's Leagues_V2_GetInfo, the introduction's Leagues_V2_SetLeaguesCenterFTUE)
// and for the levers of loyalty, leagues, challenges and tickets; what each player has of them is
// kept in EventsPlayer and Player (GameState.Loyalty.cs).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    public partial class AjaxService
    {
        partial void AddLoyaltyLevers(List<string> enables, JsonObject featureLevers)
        {
            enables.Add("feature.UnifiedClient.LeagueCenter");
        }

        /// <summary>
        /// The weekly leagues: four-week seasons of weekly intervals (numbered from 0 in the
        /// season); the tiers, lowest first, with the places promoted and demoted and what a
        /// week's finish gives.
        /// </summary>
        public const int LeaguesWeeksPerSeason = 4;
        public static readonly string[] LeaguesTierNames = { "Bronze", "Silver", "Gold" };
        private static readonly long[] LeaguesTierChips = { 1000, 5000, 20000 };
        private const int LeaguesBucketSize = 30;
        private const int LeaguesPromoted = 5;
        private const int LeaguesDemoted = 5;
        private const long WeekSeconds = 7 * 24 * 3600;
        private const int LeaguesEndOfWeekReminderHours = 24;
        private const long LeaguesPointsPerSweepstakesEntry = 100;

        private void RegisterLoyaltyActions()
        {
            // LeaguesFeature: a player who opted out is told so (error and flag -8), one below
            // LeaguesMinimumLevel that the level is too low (error -7); the others are placed in
            // their tier (flag 1) and get the tiers, the week, the season (with no season-end
            // prizes), the rate limits and the four reminders, all on: a day before the week
            // ends, Wednesday at 18:00, three days after the last visit and a day after the
            // season ends.
            On("Leagues_GetConfig", call =>
            {
                Player player = call.RequirePlayer();
                int error = LeaguesError(player);
                JsonObject config = new JsonObject { ["error"] = error, ["flag"] = error == -8 ? -8 : error < 0 ? -2 : 1, ["b_i_f_l"] = false };
                if (error < 0)
                {
                    return config;
                }
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                long week = now / WeekSeconds;
                JsonArray chips = new JsonArray();
                JsonArray xp = new JsonArray();
                JsonArray points = new JsonArray();
                for (int i = 0; i < LeaguesTierNames.Length; i++)
                {
                    chips.Add(LeaguesTierChips[i]);
                    xp.Add(10 * (i + 1));
                    points.Add(new JsonObject { ["1"] = 100 * (i + 1), ["6"] = 50 * (i + 1) });
                }
                long seasonStart = (week - week % LeaguesWeeksPerSeason) * WeekSeconds;
                config["t"] = LeaguesTiers();
                config["s_i_r"] = new JsonObject { ["Chips"] = chips, ["XP"] = xp, ["LeaguePoints"] = points };
                config["iid"] = week % LeaguesWeeksPerSeason;
                config["tr"] = (week + 1) * WeekSeconds - now;
                config["interval_start"] = week * WeekSeconds;
                config["interval_end"] = (week + 1) * WeekSeconds;
                config["s_d"] = new JsonObject
                {
                    ["s"] = week / LeaguesWeeksPerSeason,
                    ["c_i"] = week % LeaguesWeeksPerSeason,
                    ["i_c"] = LeaguesWeeksPerSeason,
                    ["s_c_s"] = seasonStart,
                    ["s_b_i"] = seasonStart + LeaguesWeeksPerSeason * WeekSeconds
                };
                foreach (string rewards in new[] { "c_r", "d_r", "g_r", "g_r_m" })
                {
                    config[rewards] = new JsonObject();
                }
                config["s_r"] = new JsonObject { ["s_g_p"] = new JsonObject(), ["s_p"] = new JsonArray() };
                config["a_r_l"] = new JsonObject
                {
                    ["m_w_t"] = 5, ["x_w_t"] = 60, ["b_w_t"] = 5, ["h_w_t"] = 300,
                    ["m_p_d"] = 5, ["h_w_d"] = 5, ["u_u_t"] = 60, ["u_c_t"] = 30
                };
                config["n_u_e"] = 1;
                config["l_t"] = new JsonObject();
                if (player.leaguesFinishedSeason >= 0)
                {
                    config["l_t"][player.leaguesFinishedSeason.ToString()] = "No purchase necessary. Open to players 18 and over. See the official rules for details.";
                }
                config["l_n"] = new JsonObject
                {
                    ["ei"] = new JsonObject { ["e"] = true, ["hb"] = LeaguesEndOfWeekReminderHours, ["t"] = LeaguesEndOfWeekReminderHours * 3600 },
                    ["es"] = new JsonObject { ["e"] = true, ["da"] = 1 },
                    ["mw"] = new JsonObject { ["e"] = true, ["dw"] = "Wednesday", ["hd"] = 18 },
                    ["cb"] = new JsonObject { ["e"] = true, ["d"] = 3 }
                };
                return config;
            });

            // The week's board of the player's tier (the placed players by score, "r" counted
            // from 0), the player's week and league points (no rewards), and the results of the
            // season the player finished last, if any.
            On("Leagues_GetBucket", call =>
            {
                Player player = call.RequirePlayer();
                int error = LeaguesError(player);
                JsonObject bucket = new JsonObject { ["error"] = error, ["flag"] = error == -8 ? -8 : error < 0 ? -2 : 1 };
                if (error < 0)
                {
                    return bucket;
                }
                List<Player> board = LeaguesPlayers(p => p.leaguesTier == player.leaguesTier);
                long week = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / WeekSeconds;
                int rank = board.IndexOf(player);
                bucket["bs"] = LeaguesBucketSize;
                bucket["lp"] = player.leaguesScore;
                bucket["bucket"] = LeaguesBoard(board, player);
                bucket["user_season_progress"] = new JsonObject { [(week % LeaguesWeeksPerSeason).ToString()] = LeaguesWeek(player.leaguesTier, player.leaguesScore, rank) };
                bucket["season_interval_rewards"] = new JsonObject();
                bucket["season_end_rewards"] = new JsonObject
                {
                    ["Chips"] = new JsonObject { ["v"] = new JsonObject() },
                    ["Item"] = new JsonObject { ["v"] = new JsonObject() },
                    ["sweepstakes"] = new JsonObject { ["v"] = new JsonObject() },
                    ["discount"] = new JsonObject { ["v"] = new JsonObject() },
                    ["LeaguePoints"] = new JsonObject { ["v"] = new JsonObject() },
                    ["XP"] = new JsonObject { ["v"] = new JsonObject() }
                };
                bucket["sep"] = new JsonObject();
                if (player.leaguesFinishedSeason >= 0)
                {
                    bucket["sef"] = player.leaguesFinishedSeason;
                    bucket["sep"] = new JsonObject { [(LeaguesWeeksPerSeason - 1).ToString()] = LeaguesWeek(player.leaguesTier, player.leaguesFinishedSeasonPoints, 0) };
                    bucket["pstc"] = LeaguesTiers();
                    bucket["sept"] = new JsonObject
                    {
                        ["h"] = "Season Sweepstakes",
                        ["s"] = "You earned {0} entries into the season's draw!",
                        ["ep"] = "One entry for every " + LeaguesPointsPerSweepstakesEntry + " league points of the season.",
                        ["eh"] = "Enter your e-mail to take part:",
                        ["ech"] = "You're in!",
                        ["ecm"] = "We will write to you if you win.",
                        ["esb"] = "Enter",
                        ["sb"] = "Submit",
                        ["db"] = "Done"
                    };
                    bucket["running_sweepstakes_info"] = new JsonObject
                    {
                        ["season"] = player.leaguesFinishedSeason,
                        ["entries"] = player.leaguesFinishedSeasonPoints / LeaguesPointsPerSweepstakesEntry,
                        ["endTime"] = (week - week % LeaguesWeeksPerSeason + LeaguesWeeksPerSeason) * WeekSeconds
                    };
                }
                return bucket;
            });

            // The player and the buddies in the leagues, by score.
            On("Leagues_V2_GetFriendsLB", call =>
            {
                Player player = call.RequirePlayer();
                int error = LeaguesError(player);
                List<Player> friends = error < 0 ? new List<Player>() : LeaguesPlayers(p => p == player || player.buddies.Contains(p.zid));
                JsonArray board = LeaguesBoard(friends, player);
                for (int i = 0; i < friends.Count; i++)
                {
                    board[i]["z"] = friends[i].zid;
                }
                return new JsonObject { ["error"] = error, ["friends"] = board };
            });

            On("Leagues_OptInOut", call =>
            {
                string action = call.GetString("action", string.Empty);
                if (action != "in" && action != "out")
                {
                    throw new AjaxError(-2, "Unknown action");
                }
                EventsOf(call.RequirePlayer()).leaguesV1OptedOut = action == "out";
                return new JsonObject { ["action"] = action };
            });

            // The season sweepstakes of the season the player finished: entering takes an e-mail
            // address, kept for the season until the player opts out.
            On("Leagues_SweepstakesOptInOut", call =>
            {
                Player player = call.RequirePlayer();
                string action = call.GetString("action", string.Empty);
                int season = (int)call.GetLong("season", -1);
                if (season < 0 || season != player.leaguesFinishedSeason)
                {
                    throw new AjaxError(-2, "No sweepstakes for season " + season);
                }
                if (action == "in")
                {
                    string email = call.GetString("email", string.Empty).Trim();
                    int at = email.IndexOf('@');
                    if (at <= 0 || email.IndexOf('.', at) < 0)
                    {
                        throw new AjaxError(-3, "Invalid e-mail address");
                    }
                    player.leaguesSweepstakesEmails[season] = email;
                }
                else if (action == "out")
                {
                    player.leaguesSweepstakesEmails.Remove(season);
                }
                else
                {
                    throw new AjaxError(-2, "Unknown action");
                }
                return new JsonObject { ["action"] = action, ["season"] = season };
            });

            // The sweepstakes rules of the season asked for, or of the current season and the one
            // the player finished, by season.
            On("Leagues_GetSweepstakesRules", call =>
            {
                Player player = call.RequirePlayer();
                List<long> seasons = new List<long>();
                long asked = call.GetLong("season_id", -1);
                if (asked >= 0)
                {
                    seasons.Add(asked);
                }
                else
                {
                    seasons.Add(DateTimeOffset.UtcNow.ToUnixTimeSeconds() / WeekSeconds / LeaguesWeeksPerSeason);
                    if (player.leaguesFinishedSeason >= 0)
                    {
                        seasons.Add(player.leaguesFinishedSeason);
                    }
                }
                JsonObject rules = new JsonObject();
                foreach (long season in seasons)
                {
                    rules[season.ToString()] = "Season " + season + " sweepstakes: no purchase necessary. Players earn one entry for every "
                        + LeaguesPointsPerSweepstakesEntry + " league points of the season and enter with an e-mail address once it ends. "
                        + "The draw closes at the end of the following season; winners are told by e-mail.";
                }
                return new JsonObject { ["r"] = rules };
            });

            // LeagueCenterFeature: the player's tier, the main tab's title and its icons (how the
            // week runs), and the questions of its FAQ.
            On("Leagues_V2_GetInfo", call => new JsonObject
            {
                ["tier"] = EventsOf(call.RequirePlayer()).leagueTier,
                ["details"] = new JsonObject
                {
                    ["t"] = LeagueCenterEntry("Weekly leagues", "Play hands to earn points and climb your league's board."),
                    ["d"] = new JsonArray(
                        LeagueCenterEntry("Earn points", "Every hand you play earns league points."),
                        LeagueCenterEntry("Get promoted", "Finish in the promotion zone to move up a tier."),
                        LeagueCenterEntry("Collect tickets", "Each week's finish earns tickets to trade for rewards."))
                },
                ["faq"] = new JsonArray(
                    LeagueCenterEntry("When does a week end?", "Every Monday; the board then starts again."),
                    LeagueCenterEntry("Can I leave the leagues?", "Yes, switch them off in the League Center."))
            });

            // LeagueCenterFtuePopup: whether the League Center's introduction is still to show.
            On("Leagues_V2_SetLeaguesCenterFTUE", call =>
            {
                EventsPlayer events = EventsOf(call.RequirePlayer());
                events.leagueCenterFtue = call.GetBool("action", events.leagueCenterFtue);
                return new JsonObject { ["lcf"] = events.leagueCenterFtue };
            });
        }

        /// <summary>
        /// The tiers as the client reads them, lowest first: name, places promoted and demoted,
        /// shown name and suffix, colour.
        /// </summary>
        private static JsonArray LeaguesTiers()
        {
            JsonArray tiers = new JsonArray();
            for (int i = 0; i < LeaguesTierNames.Length; i++)
            {
                tiers.Add(new JsonArray(LeaguesTierNames[i].ToLowerInvariant(), LeaguesPromoted, LeaguesDemoted, LeaguesTierNames[i], "I", "A05A78"));
            }
            return tiers;
        }

        private static int LeaguesError(Player player)
        {
            return EventsOf(player).leaguesV1OptedOut ? -8 : player.level < LeaguesMinimumLevel ? -7 : 0;
        }

        /// <summary>
        /// The players in the weekly leagues that match, highest score first.
        /// </summary>
        private static List<Player> LeaguesPlayers(Func<Player, bool> match)
        {
            List<Player> players = new List<Player>();
            lock (GameState.instance.sync)
            {
                foreach (Player other in GameState.instance.playersByZid.Values)
                {
                    if (LeaguesError(other) == 0 && match(other))
                    {
                        players.Add(other);
                    }
                }
            }
            players.Sort((a, b) => b.leaguesScore.CompareTo(a.leaguesScore));
            return players;
        }

        /// <summary>
        /// A board as LeaguesPlayer reads it: rank (from 0), score, hands, league points, first
        /// name and whether it is the asking player.
        /// </summary>
        private static JsonArray LeaguesBoard(List<Player> players, Player asking)
        {
            JsonArray board = new JsonArray();
            for (int i = 0; i < players.Count; i++)
            {
                board.Add(new JsonObject
                {
                    ["r"] = i, ["s"] = players[i].leaguesScore, ["hp"] = 0, ["hw"] = 0,
                    ["lp"] = players[i].leaguesScore, ["f"] = players[i].firstName, ["isMe"] = players[i] == asking
                });
            }
            return board;
        }

        /// <summary>
        /// One week of a player's season: the tier, score, league points and rank.
        /// </summary>
        private static JsonObject LeaguesWeek(int tier, long points, int rank)
        {
            return new JsonObject { ["n"] = 0, ["t"] = tier, ["s"] = points, ["lp"] = points, ["r"] = Math.Max(0, rank) };
        }

        /// <summary>
        /// An icon, title or question of the League Center: its text and the atlas sprite it shows.
        /// </summary>
        private static JsonObject LeagueCenterEntry(string title, string body)
        {
            return new JsonObject { ["title"] = title, ["body"] = body, ["atlasName"] = "LeagueCenterAtlas", ["spriteName"] = "icon" };
        }
    }
}
