// Stands in for the AJAX actions of loyalty, leagues, challenges, tickets and tournaments
// (configurations, competition events, outros): what each player has of them is kept beside the
// player (EventsPlayer) and goes with the players when the state is reset.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    public partial class AjaxService
    {
        /// <summary>
        /// Features of tournaments, leagues, challenges and loyalty that the levers switch on.
        /// </summary>
        public static readonly string[] EventsFeatures =
        {
            "feature.UnifiedClient.LoyaltyFeature",
            "feature.UnifiedClient.Leagues",
            "feature.UnifiedClient.LeaguesV2Feature",
            "feature.UnifiedClient.ChallengesFeature",
            "feature.UnifiedClient.TicketRewardsFeature",
            "feature.UnifiedClient.TournamentOutroFeature",
            "feature.UnifiedClient.CompetitionEvents",
            "SitNGoFeature",
            "Shootout",
            "MttFeature"
        };

        private void RegisterEventActions()
        {
            RegisterPopupActions();

            // LoyaltyFeature: the player's points, the points not yet shown in the lobby and the
            // current tier on every answer; the tiers, benefits, FAQ and ways of earning points
            // when the client asks for all the data (its first fetch).
            On("Loyalty_GetLoyaltyData", call =>
            {
                Player player = call.RequirePlayer();
                EventsPlayer events = EventsOf(player);
                bool all = call.GetBool("shouldFetchAllData");
                JsonObject data = new JsonObject
                {
                    ["loyaltyPoints"] = player.loyaltyPoints,
                    ["unseenLoyaltyPoints"] = Math.Max(0, player.loyaltyPoints - events.loyaltyPointsSeen),
                    ["currentTier"] = LoyaltyTier(LoyaltyTierIndex(player.loyaltyPoints)),
                    ["shouldFetchAllData"] = all
                };
                if (all)
                {
                    JsonArray tiers = new JsonArray();
                    for (int i = 0; i < LoyaltyTierNames.Length; i++)
                    {
                        tiers.Add(LoyaltyTier(i));
                    }
                    data["tiersInfo"] = tiers;
                    data["benefitsInfo"] = new JsonObject
                    {
                        ["chipPurchase"] = LoyaltyListEntry("Chip purchase bonus", "+{0}% chips on every purchase", "icon_chips"),
                        ["goldPurchase"] = LoyaltyListEntry("Gold purchase bonus", "+{0}% gold on every purchase", "icon_gold"),
                        ["chipGift"] = LoyaltyListEntry("Daily chip gift", "x{0} daily gift", "icon_gift"),
                        ["vipSupport"] = LoyaltyListEntry("VIP support", "Priority support", "icon_support")
                    };
                    data["accumulationInfo"] = new JsonObject
                    {
                        ["purchase"] = LoyaltyListEntry("Buy chips or gold", "1 point per cent spent", "icon_purchase"),
                        ["play"] = LoyaltyListEntry("Play hands", "1 point per 10 hands", "icon_play"),
                        ["levelUp"] = LoyaltyListEntry("Level up", "25 points per level", "icon_level")
                    };
                    data["faqInfo"] = new JsonArray
                    {
                        new JsonObject { ["title"] = "What are loyalty points?", ["body"] = "Points you earn by playing and buying.", ["assetAtlas"] = "LoyaltyAtlas", ["assetSprite"] = "faq_points" },
                        new JsonObject { ["title"] = "How do I reach the next tier?", ["body"] = "Earn the points the next tier asks for.", ["assetAtlas"] = "LoyaltyAtlas", ["assetSprite"] = "faq_tiers" }
                    };
                }
                return new JsonObject { ["loyaltyResponseData"] = data };
            });

            // The lobby showed the "+N points" floater: those points are seen.
            On("Loyalty_MarkSeenLobbyPoints", call =>
            {
                Player player = call.RequirePlayer();
                EventsPlayer events = EventsOf(player);
                events.loyaltyPointsSeen = Math.Min(player.loyaltyPoints, events.loyaltyPointsSeen + Math.Max(0, call.GetLong("displayedPoints")));
                return new JsonObject { ["seen"] = true };
            });

            // TicketRewardsFeature: tickets and, per reward tier, its cost in tickets and texts; a
            // redeem spends the tier's tickets and answers the tickets left (apt) and the reward
            // (c chips, xp, g gold), which the player's balances take.
            On("TicketRewards_GetTickets", call =>
            {
                JsonObject tiers = new JsonObject();
                for (int i = 0; i < TicketTierKeys.Length; i++)
                {
                    tiers[TicketTierKeys[i]] = new JsonObject
                    {
                        ["ticketAmount"] = TicketTierCosts[i],
                        ["localizedTitle"] = TicketTierTitles[i] + " reward",
                        ["localizedGetMoreText"] = "Get " + TicketTierCosts[i] + " tickets"
                    };
                }
                return new JsonObject { ["tickets"] = call.RequirePlayer().tickets, ["rewardsLocalizedData"] = tiers };
            });
            On("TicketRewards_RedeemTicketsForRewards", call =>
            {
                Player player = call.RequirePlayer();
                int tier = Array.IndexOf(TicketTierKeys, call.GetString("rewardTier"));
                if (tier < 0)
                {
                    throw new AjaxError(-2, "Unknown reward tier");
                }
                if (player.tickets < TicketTierCosts[tier])
                {
                    throw new AjaxError(-3, "Not enough tickets");
                }
                player.tickets -= TicketTierCosts[tier];
                player.chips += TicketTierChips[tier];
                player.gold += TicketTierGold[tier];
                return new JsonObject
                {
                    ["apt"] = player.tickets,
                    ["rewardData"] = new JsonObject { ["c"] = TicketTierChips[tier], ["xp"] = TicketTierXp[tier], ["g"] = TicketTierGold[tier] }
                };
            });

            // TournamentOutroFeature: the outros of a tournament table of maxPlayers seats, by the
            // highest rank each is for: the winner, the paid places (the top three of a larger
            // table) and everyone else.
            On("TournamentOutroTreatment_Get", call =>
            {
                long seats = Math.Max(1, call.GetLong("maxPlayers", 1));
                JsonArray treatments = new JsonArray { OutroTreatment(1, "You won the " + call.GetString("tournamentType", "tournament") + "!", "FFD700") };
                if (seats > 3)
                {
                    treatments.Add(OutroTreatment(3, "You finished in the money!", "C0C0C0"));
                }
                if (seats > 1)
                {
                    treatments.Add(OutroTreatment(seats, "Better luck next time", "808080"));
                }
                return new JsonObject { ["td"] = treatments };
            });

            // ChallengesFeature: the challenges with the player's progress (Completed once the
            // goal is reached, Claimed once its tickets are collected), the introductions seen and
            // the tickets waiting; a claim adds the tickets of the completed challenges named (and
            // the waiting ones when asked) to the player's tickets.
            On("Challenges_GetChallengesData", call =>
            {
                EventsPlayer events = EventsOf(call.RequirePlayer());
                JsonArray challenges = new JsonArray();
                for (int i = 0; i < ChallengeIds.Length; i++)
                {
                    challenges.Add(new JsonObject
                    {
                        ["id"] = ChallengeIds[i],
                        ["isDaily"] = ChallengeDaily[i],
                        ["status"] = ChallengeStatus(events, i),
                        ["goal"] = ChallengeGoals[i],
                        ["currentProgress"] = Math.Min(ChallengeGoals[i], ChallengeProgress(events, i)),
                        ["rewardAmount"] = ChallengeTickets[i],
                        ["requirements"] = new JsonObject { ["minBigBlind"] = ChallengeMinBigBlinds[i], ["minBuyIn"] = 0 },
                        ["deltaExpirationTime"] = ChallengeDaily[i] ? 24 * 3600 : 7 * 24 * 3600
                    });
                }
                JsonObject ftue = new JsonObject();
                foreach (string key in ChallengeFtueKeys)
                {
                    ftue[key] = events.challengeFtueSeen.Contains(key);
                }
                return new JsonObject { ["challenges"] = challenges, ["ftue"] = ftue, ["pendingTickets"] = events.pendingChallengeTickets };
            });
            On("Challenges_MarkSeenFtueKey", call =>
            {
                EventsOf(call.RequirePlayer()).challengeFtueSeen.Add(call.GetString("ftueKey", string.Empty));
                return new JsonObject { ["seen"] = true };
            });
            On("Challenges_ClaimTickets", call =>
            {
                Player player = call.RequirePlayer();
                EventsPlayer events = EventsOf(player);
                JsonArray claimed = new JsonArray();
                JsonArray ids = call.requestData["claimIds"] as JsonArray;
                if (ids != null)
                {
                    foreach (JsonNode node in ids)
                    {
                        int i = Array.IndexOf(ChallengeIds, node == null ? null : node.ToString());
                        if (i >= 0 && ChallengeStatus(events, i) == "Completed")
                        {
                            events.challengesClaimed.Add(ChallengeIds[i]);
                            player.tickets += ChallengeTickets[i];
                            claimed.Add(ChallengeIds[i]);
                        }
                    }
                }
                if (call.GetBool("claimPending"))
                {
                    player.tickets += events.pendingChallengeTickets;
                    events.pendingChallengeTickets = 0;
                }
                return new JsonObject { ["claimedIds"] = claimed, ["tickets"] = player.tickets, ["pendingTickets"] = events.pendingChallengeTickets };
            });

            // LeaguesCareerButton: the career of the player named by sn and uid, as "h", the
            // weeks finished in each tier.
            On("Leagues_V2_GetUserCareer", call =>
            {
                call.RequirePlayer();
                long snid = call.GetLong("sn", -1);
                long uid = call.GetLong("uid", -1);
                Player viewed = GameState.instance.FindPlayerBy(p => p.snid == snid && p.uid == uid);
                if (viewed == null)
                {
                    throw new AjaxError(-2, "Unknown player");
                }
                JsonArray history = new JsonArray();
                foreach (int weeks in EventsOf(viewed).leagueTierWeeks)
                {
                    history.Add(weeks);
                }
                return new JsonObject { ["h"] = history };
            });

            // LeaguesV2Feature: the tiers, the player's options, this week's bucket (the opted-in
            // players of the player's tier by score) and the friends board (the player and the
            // buddies by score); an opted-out player is on neither board.
            On("Leagues_V2_GetUserLeaderboards", call =>
            {
                Player player = call.RequirePlayer();
                EventsPlayer events = EventsOf(player);
                JsonArray tiers = new JsonArray();
                for (int i = 0; i < LeagueTierCount; i++)
                {
                    tiers.Add(new JsonObject
                    {
                        ["n"] = LeagueTierNames[i].ToLowerInvariant(),
                        ["loc"] = LeagueTierNames[i],
                        ["p"] = LeaguePromotionCutoff(i),
                        ["pt"] = LeaguePromotionTickets(i),
                        ["d"] = LeagueDemotionCutoff(i),
                        ["dt"] = LeagueDemotionTickets(i),
                        ["st"] = LeagueSafeTickets(i),
                        ["g"] = LeagueInstantPromotionGoal(i),
                        ["ipt"] = LeagueInstantPromotionTickets(i)
                    });
                }
                long weekSeconds = 7 * 24 * 3600;
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                JsonObject leagues = new JsonObject
                {
                    ["config"] = new JsonObject
                    {
                        ["t"] = tiers,
                        ["iid"] = "week" + (now / weekSeconds),
                        ["oi"] = events.leagueOptedIn,
                        ["lcf"] = events.leagueCenterFtue,
                        ["locked"] = false,
                        ["rr"] = 300,
                        ["rtl"] = true
                    }
                };
                List<Player> bucket = new List<Player>();
                List<Player> friends = new List<Player>();
                lock (GameState.instance.sync)
                {
                    events.leagueBoardsServed ??= DateTime.UtcNow;
                    foreach (Player other in GameState.instance.playersByZid.Values)
                    {
                        EventsPlayer otherEvents = EventsOf(other);
                        if (!otherEvents.leagueOptedIn)
                        {
                            continue;
                        }
                        if (otherEvents.leagueTier == events.leagueTier)
                        {
                            bucket.Add(other);
                        }
                        if (other == player || player.buddies.Contains(other.zid))
                        {
                            friends.Add(other);
                        }
                    }
                }
                leagues["leagueLB"] = new JsonObject
                {
                    ["bs"] = LeagueBucketSize,
                    ["tier"] = events.leagueTier,
                    ["tr"] = weekSeconds - now % weekSeconds,
                    ["bucket"] = LeagueBoard(bucket)
                };
                leagues["friendLB"] = new JsonObject { ["omitted"] = false, ["friends"] = LeagueBoard(friends) };
                return new JsonObject { ["newState"] = false, ["error"] = false, ["leagues"] = leagues };
            });
            On("Leagues_V2_OptInOut", call =>
            {
                EventsPlayer events = EventsOf(call.RequirePlayer());
                events.leagueOptedIn = call.GetBool("action", events.leagueOptedIn);
                return new JsonObject { ["oi"] = events.leagueOptedIn };
            });

            // ShootoutFeature: the shootouts, three rounds each (players, winners and prizes per
            // round, the buy-in and the gold it costs to skip to rounds 2 and 3).
            On("Tournaments_ShootoutConfigs", call =>
            {
                call.RequirePlayer();
                JsonArray configs = new JsonArray();
                for (int i = 0; i < ShootoutIds.Length; i++)
                {
                    long buyIn = ShootoutBuyIns[i];
                    configs.Add(new JsonObject
                    {
                        ["id"] = ShootoutIds[i],
                        ["rounds"] = 3,
                        ["buyin"] = buyIn,
                        ["players"] = new JsonArray(6, 6, 6),
                        ["winner_count"] = new JsonArray(1, 1, 3),
                        ["payouts"] = new JsonArray(new JsonArray(0L), new JsonArray(0L), new JsonArray(buyIn * 100, buyIn * 50, buyIn * 25)),
                        ["skip_costs"] = new JsonObject
                        {
                            ["2"] = new JsonObject { ["cost"] = ShootoutSkipGold[0], ["currency"] = "gold" },
                            ["3"] = new JsonObject { ["cost"] = ShootoutSkipGold[1], ["currency"] = "gold" }
                        }
                    });
                }
                return new JsonObject { ["configs"] = configs };
            });

            // MttFeature: the next multi-table tournament of group MttGroupId starts at the next
            // MttIntervalMinutes boundary, or at the one after when the next is less than
            // MttCountdownMinSeconds away (its lobby card would stop counting down and hide Join
            // before a player could tap it); players check in from the last boundary on.
            On("MultiTableTournament_Get", call =>
            {
                call.RequirePlayer();
                long interval = MttIntervalMinutes * 60 * 1000L;
                long nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                long lastBoundary = nowMs / interval * interval;
                long start = lastBoundary + interval;
                start += start - nowMs < MttCountdownMinSeconds * 1000L ? interval : 0;
                return new JsonObject
                {
                    ["tournamentId"] = MttGroupId.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    ["startTimestamp"] = start,
                    ["joinableTimestamp"] = lastBoundary,
                    ["tournamentState"] = "checkingIn",
                    ["infoPage"] = new JsonObject
                    {
                        ["titleTxt"] = "Half-Hourly Freeroll",
                        ["bodyTxt"] = "Buy in for 2,000 chips. The last players with chips share 100,000 chips.",
                        ["rulesTxt"] = "Blinds rise every 5 hands. Players are moved to keep the tables full.",
                        ["prizes"] = new JsonArray(new JsonObject { ["chips"] = 50000 }, new JsonObject { ["chips"] = 30000 }, new JsonObject { ["chips"] = 20000 })
                    }
                };
            });
        }

        /// <summary>
        /// The tournament levers: the shares of a sit and go's prize pool by finishing place,
        /// first place first; the lobby's lucky bonus button; the generic popups and the popups
        /// the game server pushes; the competition events' progress data.
        /// </summary>
        partial void AddEventsLevers(List<string> enables, JsonObject featureLevers)
        {
            featureLevers["UnifiedClient"]["SitNGoPrizeDistribution"] = new JsonArray(0.5, 0.3, 0.2);
            enables.Add("feature.UnifiedClient.ShowLuckyBonusButtonLever");
            if (GameState.instance.noProgressiveLuckyBonus)
            {
                enables.Remove("feature.UnifiedClient.ProgressiveLuckyBonus");
            }
            enables.Add("feature.UnifiedClient.GenericPopupInstantFeature");
            enables.Add("feature.UnifiedClient.PlayerLoveWeekInstantFeature");
            enables.Add("SmartfoxMessaging");
            enables.Add("CompetitionEvents_Helpers_ProgressData");
        }

        /// <summary>
        /// An outro as TournamentOutroTreatmentModel reads it: rank, prefab, colour, title, button
        /// text and the images to preload (none).
        /// </summary>
        private static JsonObject OutroTreatment(long rank, string title, string color)
        {
            return new JsonObject
            {
                ["r"] = rank,
                ["pn"] = "NormalOutroPopup",
                ["tc"] = color,
                ["tt"] = title,
                ["but"] = "Play again",
                ["url"] = new JsonObject()
            };
        }

        public const long CompetitionPointsPerLevel = 100;

        public const int LeaguesMinimumLevel = 5;

        public static readonly string[] LeagueTierNames = { "Bronze", "Silver", "Gold", "Platinum", "Diamond" };
        public const int LeagueBucketSize = 30;

        /// <summary>
        /// A leaderboard as LeaderboardPlayer reads it: rank, score, first name, picture, zid and
        /// tier, highest score first.
        /// </summary>
        private static JsonArray LeagueBoard(List<Player> players)
        {
            players.Sort((a, b) => EventsOf(b).leagueScore.CompareTo(EventsOf(a).leagueScore));
            JsonArray board = new JsonArray();
            for (int i = 0; i < players.Count; i++)
            {
                EventsPlayer events = EventsOf(players[i]);
                board.Add(new JsonObject
                {
                    ["r"] = i,
                    ["s"] = events.leagueScore,
                    ["f"] = players[i].firstName,
                    ["p"] = string.Empty,
                    ["z"] = players[i].zid,
                    ["t"] = events.leagueTier
                });
            }
            return board;
        }

        /// <summary>
        /// The league tiers of the career history.
        /// </summary>
        public const int LeagueTierCount = 5;

        /// <summary>
        /// Per League Center tier (0 the lowest): the places promoted at the week's end (none
        /// from the top tier), the first place demoted (none from the lowest), the tickets a
        /// week's promotion, demotion and stay earn, and the week's score that promotes at once
        /// with its tickets.
        /// </summary>
        private static int LeaguePromotionCutoff(int tier) { return tier < LeagueTierCount - 1 ? 3 : 0; }
        private static int LeagueDemotionCutoff(int tier) { return tier > 0 ? LeagueBucketSize - 3 : LeagueBucketSize; }
        private static int LeaguePromotionTickets(int tier) { return 5 * (tier + 1); }
        private static int LeagueDemotionTickets(int tier) { return tier + 1; }
        private static int LeagueSafeTickets(int tier) { return 2 * (tier + 1); }
        private static long LeagueInstantPromotionGoal(int tier) { return 10000L * (tier + 1); }
        private static int LeagueInstantPromotionTickets(int tier) { return 10 * (tier + 1); }

        /// <summary>
        /// InstantPromotionPopup's payload, as on the player's week score passing the tier's
        /// goal: the player moves up a tier at once and earns its tickets. Null at the top tier.
        /// </summary>
        public static JsonObject LeagueInstantPromotion(Player player)
        {
            EventsPlayer events = EventsOf(player);
            int from = events.leagueTier;
            if (from >= LeagueTierCount - 1)
            {
                return null;
            }
            events.leagueTier = from + 1;
            player.tickets += LeagueInstantPromotionTickets(from);
            return new JsonObject
            {
                ["tier"] = from + 1,
                ["surpassedGoal"] = LeagueInstantPromotionGoal(from),
                ["reward"] = LeagueInstantPromotionTickets(from),
                ["topTier"] = from + 1 == LeagueTierCount - 1,
                ["tiersInfo"] = LeagueTierSteps(from, from + 1)
            };
        }

        /// <summary>
        /// EOWRolloverPopup's payload, as the week ends: by the player's place in the tier's
        /// board the player is promoted, stays or is demoted, earns that tickets, has the week
        /// counted in the career and starts the next week at 0. Null for a player not in the
        /// leagues.
        /// </summary>
        public static JsonObject LeagueWeekRollover(Player player)
        {
            EventsPlayer events = EventsOf(player);
            if (!events.leagueOptedIn)
            {
                return null;
            }
            int prev = events.leagueTier;
            List<Player> board = new List<Player>();
            foreach (Player other in GameState.instance.playersByZid.Values)
            {
                if (EventsOf(other).leagueOptedIn && EventsOf(other).leagueTier == prev)
                {
                    board.Add(other);
                }
            }
            board.Sort((a, b) => EventsOf(b).leagueScore.CompareTo(EventsOf(a).leagueScore));
            int rank = board.IndexOf(player);
            int tier = rank < LeaguePromotionCutoff(prev) ? prev + 1 : rank >= LeagueDemotionCutoff(prev) ? prev - 1 : prev;
            int reward = tier > prev ? LeaguePromotionTickets(prev) : tier < prev ? LeagueDemotionTickets(prev) : LeagueSafeTickets(prev);
            long score = events.leagueScore;
            events.leagueTierWeeks[prev]++;
            events.leagueTier = tier;
            events.leagueScore = 0;
            player.tickets += reward;
            return new JsonObject
            {
                ["prevTier"] = prev,
                ["tier"] = tier,
                ["rank"] = (rank + 1).ToString(),
                ["score"] = score,
                ["reward"] = reward,
                ["topTier"] = tier == LeagueTierCount - 1,
                ["tiersInfo"] = LeagueTierSteps(prev, tier)
            };
        }

        /// <summary>
        /// The badges a tier change walks through, from one tier to the other: the tier's name
        /// ("n", the badge's sprite) and shown name ("l").
        /// </summary>
        private static JsonArray LeagueTierSteps(int from, int to)
        {
            JsonArray steps = new JsonArray();
            for (int i = from; ; i += Math.Sign(to - from))
            {
                steps.Add(new JsonObject { ["n"] = LeagueTierNames[i].ToLowerInvariant(), ["l"] = LeagueTierNames[i] });
                if (i == to)
                {
                    return steps;
                }
            }
        }

        /// <summary>
        /// The challenges the stand-in gives every player: daily or weekly, the goal, the
        /// tickets they earn and the big blind a table needs for them to count (0: any table).
        /// </summary>
        public static readonly string[] ChallengeIds = { "winHands", "playHands", "playTournament" };
        private static readonly bool[] ChallengeDaily = { true, true, false };
        private static readonly long[] ChallengeGoals = { 3, 10, 1 };
        public static readonly int[] ChallengeTickets = { 2, 3, 5 };
        private static readonly long[] ChallengeMinBigBlinds = { 100, 0, 0 };
        private static readonly string[] ChallengeFtueKeys = { "lobbyAppEntry", "lobbyMenuTapChallenge", "lobbyMenuStakesSlider", "tableProgress", "tableMenuProgress", "lobbyTicket", "tableTicket", "lobbyPrize", "lobbyMenuPrize", "lobbyMenuPendingTickets" };

        private static long ChallengeProgress(EventsPlayer events, int index)
        {
            long progress;
            return events.challengeProgress.TryGetValue(ChallengeIds[index], out progress) ? progress : 0;
        }

        private static string ChallengeStatus(EventsPlayer events, int index)
        {
            if (events.challengesClaimed.Contains(ChallengeIds[index]))
            {
                return "Claimed";
            }
            return ChallengeProgress(events, index) >= ChallengeGoals[index] ? "Completed" : "InProgress";
        }

        /// <summary>
        /// The shootouts the stand-in runs (the first is the default), their buy-ins and the gold
        /// a skip to round 2 and to round 3 costs.
        /// </summary>
        public static readonly int[] ShootoutIds = { 11, 12 };
        public static readonly long[] ShootoutBuyIns = { 1000, 10000 };
        public static readonly int[] ShootoutSkipGold = { 10, 25 };

        /// <summary>
        /// The buy-in of the shootout of that id (the first shootout's for an unknown id).
        /// </summary>
        public static long ShootoutBuyIn(int shootoutId)
        {
            return ShootoutBuyIns[Math.Max(0, Array.IndexOf(ShootoutIds, shootoutId))];
        }

        /// <summary>
        /// The multi-table tournament group the stand-in runs, how often it starts, and the least
        /// time its lobby card gets to count down to the start.
        /// </summary>
        public const int MttGroupId = 7;
        public const int MttIntervalMinutes = 30;
        public const int MttCountdownMinSeconds = 60;
        /// <summary>
        /// The ticket reward tiers (bronze, silver, gold): cost in tickets and what each gives.
        /// </summary>
        public static readonly string[] TicketTierKeys = { "b", "s", "g" };
        private static readonly string[] TicketTierTitles = { "Bronze", "Silver", "Gold" };
        public static readonly int[] TicketTierCosts = { 5, 15, 40 };
        public static readonly long[] TicketTierChips = { 1000, 5000, 20000 };
        private static readonly int[] TicketTierXp = { 10, 50, 200 };
        public static readonly int[] TicketTierGold = { 0, 1, 5 };

        /// <summary>
        /// The loyalty tiers, lowest first, and the points each starts at.
        /// </summary>
        public static readonly string[] LoyaltyTierNames = { "Bronze", "Silver", "Gold", "Platinum" };
        public static readonly long[] LoyaltyTierMinPoints = { 0, 1000, 5000, 20000 };

        private static readonly ConditionalWeakTable<Player, EventsPlayer> eventsByPlayer = new ConditionalWeakTable<Player, EventsPlayer>();

        /// <summary>
        /// What the stand-in keeps of the player's loyalty, leagues, challenges and tournaments.
        /// </summary>
        public static EventsPlayer EventsOf(Player player)
        {
            return eventsByPlayer.GetValue(player, p => new EventsPlayer());
        }

        public static int LoyaltyTierIndex(long points)
        {
            int index = 0;
            for (int i = 0; i < LoyaltyTierMinPoints.Length; i++)
            {
                if (points >= LoyaltyTierMinPoints[i])
                {
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// A tier as Tier reads it: index, client id (from 1), name, points range, benefits and
        /// the badge prefab; higher tiers give larger purchase bonuses.
        /// </summary>
        private static JsonObject LoyaltyTier(int index)
        {
            bool last = index == LoyaltyTierNames.Length - 1;
            int percent = 5 * index;
            return new JsonObject
            {
                ["tierIndex"] = index,
                ["tierClientId"] = index + 1,
                ["tierName"] = LoyaltyTierNames[index],
                ["minPoints"] = LoyaltyTierMinPoints[index],
                ["maxPoints"] = last ? LoyaltyTierMinPoints[index] * 10 : LoyaltyTierMinPoints[index + 1] - 1,
                ["tierAssetName"] = "LoyaltyBadge" + LoyaltyTierNames[index],
                ["tierBenefits"] = new JsonObject
                {
                    ["tierClientId"] = index + 1,
                    ["benefitDetails"] = new JsonObject
                    {
                        ["chipPurchase"] = new JsonObject { ["enabled"] = index > 0, ["multiplier"] = 1.0 + percent / 100.0, ["percent"] = percent },
                        ["goldPurchase"] = new JsonObject { ["enabled"] = index > 1, ["multiplier"] = 1.0 + percent / 100.0, ["percent"] = percent },
                        ["chipGift"] = new JsonObject { ["enabled"] = true, ["multiplier"] = 1 + index, ["percent"] = 0 },
                        ["vipSupport"] = new JsonObject { ["enabled"] = last, ["multiplier"] = 1, ["percent"] = 0 }
                    }
                }
            };
        }

        /// <summary>
        /// A benefit or a way of earning points, with its tooltip.
        /// </summary>
        private static JsonObject LoyaltyListEntry(string name, string cellText, string sprite)
        {
            return new JsonObject
            {
                ["localizedName"] = name,
                ["cellText"] = cellText,
                ["atlasName"] = "LoyaltyAtlas",
                ["spriteName"] = sprite,
                ["tooltip"] = new JsonObject
                {
                    ["tooltipIdentifier"] = sprite,
                    ["tooltipHeader"] = name,
                    ["tooltipText"] = cellText,
                    ["tooltipButtonText"] = string.Empty,
                    ["tooltipButtonAction"] = string.Empty
                }
            };
        }
    }
}
