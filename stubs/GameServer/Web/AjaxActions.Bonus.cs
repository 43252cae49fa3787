// Stands in for the AJAX actions of the lucky bonus streak and of feedback, the EP reminder
// templates (LOCAL_NOTIF), and names the switches of the bonus,
// settings and notification features, which the levers answer lists as featureEnables.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    public partial class AjaxService
    {
        public const int StreakDays = 7;

        /// <summary>
        /// The share of the lucky bonus added on each day of the streak, as text (0.1 is 10%).
        /// </summary>
        public static readonly string[] StreakDailyBonus = { "0.1", "0.2", "0.3", "0.4", "0.5", "0.75", "1" };

        public static readonly string[] BonusFeatures =
        {
            "LuckyBonus",
            "feature.UnifiedClient.ProgressiveLuckyBonus",
            "NotificationSettings",
            "LocalNotif",
            "PlayerPreferencesFeature",
            "RateApp",
            "LegacyFeedbackFeature",
            "feature.UnifiedClient.SyncPlayerPreferences"
        };

        /// <summary>
        /// A player's streak: the day (UTC) of the last visit, the day of the streak reached and
        /// the one the player saw before it.
        /// </summary>
        public class Streak
        {
            public DateTime lastDay = DateTime.MinValue;
            public int current;
            public int previous;
        }

        private readonly ConditionalWeakTable<Player, Streak> streaks = new ConditionalWeakTable<Player, Streak>();

        /// <summary>
        /// The categories the feedback popup offers: {ID, ORDER_ID, DESC}.
        /// </summary>
        public static readonly string[] FeedbackCategories = { "Gameplay", "Chips and purchases", "Tournaments", "Other" };

        private static readonly ConditionalWeakTable<Player, List<long>> feedbackRatings = new ConditionalWeakTable<Player, List<long>>();

        /// <summary>
        /// The ratings a player gave (Feedback_GiveFeedback), latest last.
        /// </summary>
        public static List<long> FeedbackRatingsOf(Player player)
        {
            return feedbackRatings.GetOrCreateValue(player);
        }

        private void RegisterBonusActions()
        {
            // LegacyFeedbackFeature: FeedbackOptions [{ID, ORDER_ID, DESC}].
            On("Feedback_GetFeedbackOptions", call =>
            {
                JsonArray options = new JsonArray();
                for (int i = 0; i < FeedbackCategories.Length; i++)
                {
                    options.Add(new JsonObject { ["ID"] = (i + 1).ToString(), ["ORDER_ID"] = i, ["DESC"] = FeedbackCategories[i] });
                }
                return new JsonObject { ["FeedbackOptions"] = options };
            });

            // FeedbackPopup: a rating of 1 to 5 is recorded for the player.
            On("Feedback_GiveFeedback", call =>
            {
                Player player = call.RequirePlayer();
                long rating = call.GetLong("rating");
                if (rating < 1 || rating > 5)
                {
                    throw new AjaxError(-3, "Invalid rating");
                }
                FeedbackRatingsOf(player).Add(rating);
                return new JsonObject { ["received"] = true };
            });

            // ProgressiveLuckyBonusFeature: vipBonus, dailyBonus (7 shares), previousStreak,
            // currentStreak (1..7), lnTimeLeft (when the streak is lost, seconds since 1970) and
            // nextRolloverTimestamp.
            On("ProgressiveLuckyBonus_Get", call =>
            {
                Player player = call.RequirePlayer();
                Streak streak = VisitStreak(player, DateTime.UtcNow.Date);
                long rollover = new DateTimeOffset(DateTime.UtcNow.Date.AddDays(1), TimeSpan.Zero).ToUnixTimeSeconds();
                return new JsonObject
                {
                    ["vipBonus"] = player.loyaltyPoints > 0 ? "0.05" : "0",
                    ["dailyBonus"] = Json.Strings(StreakDailyBonus),
                    ["previousStreak"] = streak.previous,
                    ["currentStreak"] = streak.current,
                    ["lnTimeLeft"] = rollover + 22 * 3600,
                    ["nextRolloverTimestamp"] = rollover
                };
            });
        }

        /// <summary>
        /// A visit on the day after the last one moves the streak on (after the last day it starts
        /// again); a later one starts it again; another visit the same day changes nothing.
        /// </summary>
        public Streak VisitStreak(Player player, DateTime day)
        {
            Streak streak = streaks.GetOrCreateValue(player);
            if (streak.lastDay == day)
            {
                return streak;
            }
            if (streak.lastDay == day.AddDays(-1) && streak.current < StreakDays)
            {
                streak.previous = streak.current;
                streak.current++;
            }
            else
            {
                streak.previous = 0;
                streak.current = 1;
            }
            streak.lastDay = day;
            return streak;
        }
    }

    public partial class EpService
    {
        /// <summary>
        /// LocalNotifFeature: reminders by name, each {body (a text key), fireIn (seconds from
        /// now), ztrack {counter, kingdom, phylum}}; the free bonus one fires when the player's
        /// next free spin is ready, or after the spin's wait when it is ready now.
        /// </summary>
        private JsonNode LocalNotifTemplates(WebRequest request)
        {
            Player player = RequirePlayer(request);
            long fireIn = NextSpinSeconds(player);
            if (fireIn <= 0)
            {
                fireIn = FreeSpinHours * 3600L;
            }
            return new JsonObject
            {
                ["freeBonus"] = new JsonObject
                {
                    ["body"] = "localnotif.freeBonusReady",
                    ["fireIn"] = fireIn,
                    ["ztrack"] = new JsonObject { ["counter"] = "local_notif", ["kingdom"] = "free_bonus", ["phylum"] = "lucky_bonus" }
                }
            };
        }
    }
}
