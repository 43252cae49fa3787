/*
 * Loads the Leagues configuration with an Ajax config request when the feature starts, then keeps
 * the user's Leagues status, tier, bucket leaderboard and friends leaderboard current through
 * follow-up bucket and friends-leaderboard requests. HandleSuccess turns the config's error and
 * flag codes into currentUserStatus, parses tiers, rewards, interval, season and rate limits, and
 * then calls UpdateData, which sends both leaderboard requests after a delay. Each request's
 * completion goes through CompleteEndpointUpdate. Once both are done, it clears the in-progress
 * state, re-arms the table event listeners and lets CheckStatusForNextUpdate schedule the next
 * refresh from the current status and the rate limits. Between server updates, hand results from
 * table events change the user's local leaderboard entries and raise change events. It also keeps
 * viewed-interval markers in per-user local storage, caches sweepstakes rules requests, and
 * rebuilds per-seat table info from a socket command.
 */
#define CASINO_LOG

using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Player;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;
using Wellezo.Poker.Table.State;
using UnityEngine;

namespace Wellezo.Poker.Features.Leagues
{
    /// <summary>
    /// The Leagues Feature
    /// </summary>
    [CasinoFeature(Name)]
    public class LeaguesFeature : AjaxFeature
    {
        #region ConstantData

        /// <summary>
        /// Name of this Feature for CasinoApp.
        /// </summary>
        public const string Name = "feature.UnifiedClient.Leagues";

        /// <summary>
        /// This Feature's logging Channel.
        /// </summary>
        public const string Channel = "LeaguesFeature";

        /// <summary>
        /// Sentinel values of -1 for "no tier", "no rank" and "no season". currentTier,
        /// IsRankElite, GetImageForSubTier and showEndOfSeasonFlow compare against them, and
        /// UpdateLastViewedInterval also writes NoTier as its "nothing viewed" marker for both the
        /// interval and the season.
        /// </summary>
        public const int NoTier = -1;
        public const int NoRank = -1;
        public const int NoSeasonId = -1;

        /// <summary>
        /// Per-user local storage keys. UpdateLastViewedInterval writes the interval key and its
        /// season key together, UpdateLastViewedSeasonPerformanceId writes the season key, and
        /// HandleSuccess reads all three back with -1 as the default when a key is absent.
        /// </summary>
        public const string LastSeenIntervalStorageKey = "leaguesFeature.lastSeenNewInterval";
        public const string SeasonForLastSeenIntervalStorageKey = "leaguesFeature.lastSeasonForInterval";
        public const string LastSeenSeasonStorageKey = "leaguesFeature.lastSeenSeason";

        /// <summary>
        /// Per-user FTUE storage keys. showFtue reads the completion flag, and SetBucketData resets
        /// both keys, completion to false and phase to 0, when the server signals a new-season
        /// FTUE.
        /// </summary>
        public const string LeaguesFtueCurrentPhase = "leaguesftue.currentphase";
        public const string LeaguesIsDoneWithFtue = "leaguesftue.iscomplete";

        /// <summary>
        /// Keys of the config response. The error and flag keys are also read from the bucket and
        /// friends leaderboard responses, where they drive the same status mapping.
        /// </summary>
        private const string ResponseKeyError = "error";
        private const string ResponseKeyFlag = "flag";
        private const string ResponseKeyTableStatus = "shouldShowTableStatus";
        private const string ResponseKeyMidseasonFlowSeen = "m_h_s";
        private const string ResponseKeyEliteUserCount = "n_u_e";
        private const string ResponseKeyLegalFinePrint = "l_t";
        private const string ResponseKeyLocalNotif = "l_n";

        /// <summary>
        /// Localization keys for the opt in/out confirmation popup, exposed publicly so UI code can
        /// build that popup.
        /// </summary>
        public const string ConfirmationPopupTitleLocalizationKey = "league.option.confirm.title";
        public const string ConfirmationPopupBodyLocalizationKey = "league.option.confirm.body";
        public const string ConfirmationPopupConfirmLocalizationKey = "league.option.confirm.confirmButton";
        public const string ConfirmationPopupCancelLocalizationKey = "league.option.confirm.cancelButton";

        /// <summary>
        /// Action strings that OptInOut passes to SetOptInOutRequest; true selects the opt-in
        /// action and false the opt-out action.
        /// </summary>
        private const string OptInAction = "in";
        private const string OptOutAction = "out";

        /// <summary>
        /// Fallback delay for OnUserLevelledUp when rateLimits has not been parsed yet; 30 seconds
        /// becomes a 30000 ms wait before the status check.
        /// </summary>
        private const int DefaultHandWonUpdateDelayInSeconds = 30;

        /// <summary>
        /// Keys inside bucket response entries and related bucket fields. SetBucketData declares
        /// local constants with some of the same names and values, and within that method the
        /// locals take precedence.
        /// </summary>
        private const string BucketKey = "bucket";
        private const string BucketSizeKey = "bs";
        private const string HandsPlayedKey = "hp";
        private const string HandsWonKey = "hw";
        private const string LeaguesPointsKey = "lp";
        private const string RankKey = "r";
        private const string NameKey = "f";
        private const string IsUserKey = "isMe";
        private const string SeasonProgressKey = "user_season_progress";
        private const string NewUserKey = "n";
        private const string OldRankKey = "old_rank";
        private const string TargetTierKey = "target_tier";
        private const string IntervalIdKey = "iid";
        private const string IntervalTimeRemainingKey = "tr";
        private const string IntervalStartDateKey = "interval_start";
        private const string IntervalEndDateKey = "interval_end";
        private const string SweepstakesInfoKey = "running_sweepstakes_info";
        private const string SweepstakesEntriesKey = "entries";
        private const string SweepstakesSeasonKey = "season";
        private const string SeasonRewardsKey = "season_end_rewards";
        private const string IntervalRewardsKey = "season_interval_rewards";
        private const string ShowInterspersedIntervalFtueKey = "niif";
        private const string ShowNewSeasonFtueKey = "mnsf";
        private const string ShowNewIntervalKey = "nif";
        private const string SeasonRewardsChipsKey = "Chips";
        private const string SeasonRewardsValueKey = "v";
        private const string SeasonRewardsTableGiftsKey = "Item";
        private const string SeasonRewardsSweepstakesEntriesKey = "sweepstakes";
        private const string SeasonRewardsDiscountKey = "discount";
        private const string ProfilePictureKey = "p";
        private const string SweepstakesInfoSeasonKey = "season";
        private const string SweepstakesInfoEntriesKey = "entries";
        private const string SweepstakesInfoEndTimeKey = "endTime";
        private const string ShowEndOfSeasonKey = "sef";
        private const string SeasonPerformanceKey = "sep";
        private const string SweepstakesEosTextsKey = "sept";
        private const string PreviousSeasonTierConfig = "pstc";
        private const string LastDisplayedRankKey = "lastDisplayedLeaguesBucketRank";

        /// <summary>
        /// Top-level keys of the config response, read by ParseTierDescriptions,
        /// ParseTierIntervalRewards, ParseSeasonDetails and ParseRateLimitData.
        /// </summary>
        private const string ResponseKeyTierData = "t";
        private const string ResponseKeyIntervalRewards = "s_i_r";
        private const string ResponseKeySeasonData = "s_d";
        private const string ResponseKeyChipRewards = "c_r";
        private const string ResponseKeyDiscountRewards = "d_r";
        private const string ResponseKeyTableGiftRewards = "g_r";
        private const string ResponseKeyTableGiftRewardsMetaData = "g_r_m";
        private const string ResponseKeySweepstakesRewards = "s_r";
        private const string ResponseKeyAjaxRateLimiter = "a_r_l";
        private const string ResponseKeyBufferIntervalFriendLeaderboardEnabled = "b_i_f_l";

        /// <summary>
        /// Reward type names used as array keys in the config's interval rewards. ParseRewards also
        /// uses the XP and LeaguePoints names as dictionary keys inside bucket reward data.
        /// </summary>
        private const string IntervalRewardChips = "Chips";
        private const string IntervalRewardXp = "XP";
        private const string IntervalRewardLeaguePoints = "LeaguePoints";

        /// <summary>
        /// Keys inside the season dictionary; ParseSeasonDetails reads every one of them with
        /// strict getters.
        /// </summary>
        private const string SeasonKeyId = "s";
        private const string SeasonKeyCurrentInterval = "c_i";
        private const string SeasonKeyIntervalCount = "i_c";
        private const string SeasonKeySeasonStart = "s_c_s";
        private const string SeasonKeySeasonEnd = "s_b_i";

        /// <summary>
        /// Keys inside the rate limiter dictionary. Each is read as an integer number of seconds
        /// into LeaguesRateLimitData by ParseRateLimitData.
        /// </summary>
        private const string RateLimitKeyMinimumWaitTime = "m_w_t";
        private const string RateLimitKeyMaximumWaitTime = "x_w_t";
        private const string RateLimitKeyBackoffTime = "b_w_t";
        private const string RateLimitKeyHardCapTime = "h_w_t";
        private const string RateLimitKeyMustPlayHandDelay = "m_p_d";
        private const string RateLimitKeyHandWonDelay = "h_w_d";
        private const string RateLimitKeyUnifiedUpdateTime = "u_u_t";
        private const string RateLimitKeyUnifiedCheckTime = "u_c_t";

        /// <summary>
        /// Positions of fields inside each tier description array. ParseTierDescriptions reads the
        /// name, the promotion and demotion cutoffs, the localized name and suffix, and the color
        /// from these indexes.
        /// </summary>
        private const int TierNameIndex = 0;
        private const int PromotionCutoffIndex = 1;
        private const int DemotionCutoffIndex = 2;
        private const int LocalizedNameIndex = 3;
        private const int LocalizedSuffixIndex = 4;
        private const int TierColorIndex = 5;

        /// <summary>
        /// Keys inside friends leaderboard entries. ScoreKey is also used for bucket entries and
        /// interval stats, and RankingKey has the same value as RankKey.
        /// </summary>
        private const string ZidKey = "z";
        private const string RankingKey = "r";
        private const string ScoreKey = "s";

        /// <summary>
        /// Keys of the local notification config. The enabled key is shared by all four
        /// notification sub-dictionaries, and the other keys belong to one sub-dictionary each.
        /// </summary>
        private const string LocalNotifEnabledConfigKey = "e";
        private const string EndOfIntervalLocalNotifConfigKey = "ei";
        private const string EndOfIntervalLocalNotifHoursBeforeConfigKey = "hb";
        private const string EndOfIntervalLocalNotifThresholdConfigKey = "t";
        private const string EndOfSeasonLocalNotifConfigKey = "es";
        private const string EndOfSeasonLocalNotifDaysAfterConfigKey = "da";
        private const string MidWeekLocalNotifConfigKey = "mw";
        private const string MidWeekLocalNotifHourOfDayConfigKey = "hd";
        private const string MidWeekLocalNotifDayOfWeekConfigKey = "dw";
        private const string ComeBackLocalNotifConfigKey = "cb";
        private const string ComeBackLocalNotifDaysFromNowConfigKey = "d";

        /// <summary>
        /// Localization keys and notification names for the four local notifications, with short
        /// and long body variants, exposed publicly for code that schedules them.
        /// </summary>
        public const string LocalNotifTitleLocKey = "leagues.notifications.title";
        public const string LocalNotifEndOfIntervalBodyShortLocKey = "leagues.notifications.android.endOfInterval.body";
        public const string LocalNotifMidWeekBodyShortLocKey = "leagues.notifications.android.midWeek.body";
        public const string LocalNotifComeBackBodyShortLocKey = "leagues.notifications.android.comeBack.body";
        public const string LocalNotifEndOfSeasonBodyShortLocKey = "leagues.notifications.android.endOfSeason.body";
        public const string LocalNotifEndOfIntervalBodyLongLocKey = "leagues.notifications.ios.endOfInterval.body";
        public const string LocalNotifMidWeekBodyLongLocKey = "leagues.notifications.ios.midWeek.body";
        public const string LocalNotifComeBackBodyLongLocKey = "leagues.notifications.ios.comeBack.body";
        public const string LocalNotifEndOfSeasonLongLocKey = "leagues.notifications.ios.endOfSeason.body";

        public const string EndOfIntervalLocalNotifName = "LeaguesEndOfIntervalLocalNotif";
        public const string MidWeekLocalNotifName = "LeaguesMidWeekLocalNotif";
        public const string ComeBackLocalNotifName = "LeaguesComeBackLocalNotif";
        public const string EndOfSeasonLocalNotifName = "LeaguesEndOfSeasonLocalNotif";

        #endregion

        #region FeatureProperties

        /// <summary>
        /// The end of season sweepstakes texts
        /// </summary>
        public SweepstakesEosTexts sweepstakesEosTexts;

        /// <summary>
        /// The previous season's interval stats screen id
        /// </summary>
        public int seasonPerformanceId;

        /// <summary>
        ///  The last season ID viewed by user
        /// </summary>
        public int lastViewedSeasonPerformanceId;

        /// <summary>
        /// The sweepstakes information for the season
        /// </summary>
        public SweepstakesInformation sweepstakesInformation;

        /// <summary>
        /// Number of top ranked users in the highest tier that count as elite
        /// </summary>
        public int eliteUserCount;

        /// <summary>
        /// Number of elite users in the previous season
        /// </summary>
        public int previousSeasonEliteUserCount;

        /// <summary>
        /// The legal fine print related to Leagues Sweepstakes, by season id
        /// </summary>
        public CheckableDictionary legalFinePrintBySeasonId;

        /// <summary>
        /// Set from the config response. When true, CheckStatusForNextUpdate keeps periodic polling
        /// during the calculating and postseason states, CompleteEndpointUpdate re-arms the table
        /// listeners in postseason, and SetFriendsLeaderboardData schedules the switch to
        /// calculating while in postseason.
        /// </summary>
        public bool showFriendLeaderboardDuringBufferInterval;

        /// <summary>
        /// Local notification settings filled by ParseLocalNotificationConfigData. Each group keeps
        /// its default (0 or false) when its sub-dictionary is missing or empty. The hour and day
        /// values arrive as integers and are stored as doubles.
        /// </summary>
        public double endOfIntervalNotifHoursBefore;
        public long endOfIntervalNotifThresholdInSeconds;
        public int midWeekNotifHourOfDay;
        public System.DayOfWeek midWeekNotifDayOfWeek;
        public double comeBackNotifDaysFromNow;
        public double endOfSeasonNotifDaysAfter;
        public bool isEndOfIntervalNotificationEnabled;
        public bool isMidWeekNotificationEnabled;
        public bool isEndOfSeasonNotificationEnabled;
        public bool isComeBackNotificationEnabled;

        #endregion

        #region PrivateFields

        /// <summary>
        /// Pending sweepstakes rules callbacks keyed by season id. Several callers for one season
        /// are combined into one multicast delegate so that a single request serves them all. The
        /// dictionary is created on the first request.
        /// </summary>
        private Dictionary<int, SweepstakesRulesCallback> inProgressSweepstakesRequests;
        /// <summary>
        /// Rules text by season id; RequestSweepstakesRulesText checks it first and answers a hit
        /// synchronously without a request.
        /// </summary>
        private Dictionary<int, string> sweepstakesRulesBySeasonId;
        /// <summary>
        /// The pending opt in/out request and the caller's handler; HandleOptInOutResponse calls
        /// the handler once and then clears both.
        /// </summary>
        private SetOptInOutRequest optInOutRequest;
        private AjaxResponseHandler optInOutHandler;
        /// <summary>
        /// Compared with IntermediateState by CheckStatusForNextUpdate and by its delayed callback
        /// to decide whether a calculating-state poll is scheduled or run.
        /// </summary>
        private UpdateReason lastUpdateReason;
        /// <summary>
        /// Time when the last pair of leaderboard requests finished, set by CompleteEndpointUpdate;
        /// IsPastMainUpdateLimit measures the periodic throttle from it.
        /// </summary>
        private System.DateTime lastDataUpdateTimeUtc;
        /// <summary>
        /// Guards TurnOnUpdateListeners and TurnOffUpdateListeners so the table events are
        /// subscribed at most once and unsubscribed only when subscribed.
        /// </summary>
        private bool hasRegisteredForUpdates;
        /// <summary>
        /// True from the moment UpdateData schedules requests until both endpoint requests have
        /// completed. While it is set, any further UpdateData call is refused and returns false.
        /// </summary>
        private bool isUpdateInProgress;
        /// <summary>
        /// Pending leaderboard requests; null means that endpoint has finished or was not sent.
        /// CompleteEndpointUpdate only finishes an update cycle when both are null.
        /// </summary>
        private GetBucketRequest currentGetBucketRequest;
        private LeaguesV2.GetFriendsLeaderboardRequest currentGetFriendsLbRequest;
        /// <summary>
        /// Ensures only one PlayAHand update is sent while in NeedToPlayAHand; it is cleared
        /// whenever the status changes through the error or flag mapping.
        /// </summary>
        private bool hasSentPlayAHandUpdate;
        /// <summary>
        /// Prevents SetBucketData from stacking several calculating-switch timers; it is cleared
        /// when the scheduled callback fires.
        /// </summary>
        private bool hasScheduledCalculatingStateSwitchover;
        /// <summary>
        /// Interval id and season number the user last acknowledged. They are loaded from storage
        /// in HandleSuccess and compared with the current ones in showNewIntervalFlow.
        /// </summary>
        private int lastViewedInterval;
        private int seasonOfLastViewedInterval;
        /// <summary>
        /// Last error code read from a bucket or friends leaderboard response, with None when the
        /// key is absent; ShouldUpdateUserStatusForAjaxErrors inspects it.
        /// </summary>
        private Error latestError;

        #endregion

        #region PrivateFeatureVariables

        /// <summary>
        /// The user's old rank
        /// </summary>
        public int oldRank { get; private set; }

        /// <summary>
        /// The rank delta calculated by comparing the locally last viewed rank to the current interval bucket rank
        /// </summary>
        public int bucketRankDelta { get; private set; }

        /// <summary>
        /// The user's target tier
        /// </summary>
        public int targetTier { get; private set; }

        /// <summary>
        /// The user's current tier
        /// </summary>
        public int currentTier
        {
            // Looks up the user's stats for the current interval id in seasonProgress and returns
            // that entry's tier. It returns NoTier when the progress, the interval or that entry
            // is missing.
            get
            {
                if (seasonProgress != null && interval != null && seasonProgress.ContainsKey(interval.intervalId))
                {
                    return seasonProgress[interval.intervalId].tier;
                }

                return NoTier;
            }
        }

        /// <summary>
        /// The user counts as elite based on the previous interval's result, not the current one.
        /// For example, with interval 5, seasonProgress[4] in the highest tier index and rank 3,
        /// and eliteUserCount 10, IsRankElite returns true. Interval 0 has no previous interval and
        /// always gives false.
        /// </summary>
        public bool isUserElite
        {
            get
            {
                if (bucketLeaderboard == null)
                {
                    return false;
                }
                if (bucketLeaderboard.user == null)
                {
                    return false;
                }
                if (subTiers == null)
                {
                    return false;
                }
                if (interval == null || interval.intervalId == 0)
                {
                    return false;
                }
                if (seasonProgress == null || !seasonProgress.ContainsKey(interval.intervalId - 1))
                {
                    return false;
                }

                PlayerIntervalStats previousIntervalProgress = seasonProgress[interval.intervalId - 1];
                int previousIntervalTier = previousIntervalProgress.tier;
                int previousIntervalRank = previousIntervalProgress.rank;

                return IsRankElite(previousIntervalTier, previousIntervalRank, false);
            }
        }

        public string tierAsZtrackFamily
        {
            get
            {
                // Elite users report "-2"; everyone else reports their current tier number, so
                // tier 3 gives "3" and no tier gives "-1".
                return isUserElite ? "-2" : currentTier.ToString();
            }
        }

        /// <summary>
        /// Raised when the status actually changes, when the user's bucket rank moves or new bucket
        /// data arrives, and when friends leaderboard data arrives or the user's friend rank moves.
        /// </summary>
        public event UserStatusChangedHandler UserStatusChanged;
        public event BucketLeaderboardChangedHandler BucketLeaderboardChanged;
        public event FriendLeaderboardChangedHandler FriendLeaderboardChanged;

        /// <summary>
        /// The current interval, built only from the config response in HandleSuccess.
        /// </summary>
        public LeaguesInterval interval { get; private set; }

        public long seasonLeaguesPoints { get; private set; }

        /// <summary>
        /// Sum of leaguesPoints over seasonPerformance, recomputed on each bucket response.
        /// </summary>
        public ulong previousSeasonLeaguePoints { get; private set; }

        public List<LeaguesSubTierData> subTiers { get; private set; }

        /// <summary>
        /// Tier descriptions for the previous season. They are replaced only when a bucket response
        /// carries the previous-season tier key, and are used when callers ask for previous-season
        /// names, badges or elite checks.
        /// </summary>
        public List<LeaguesSubTierData> previousSeasonSubTiers { get; private set; }

        public LeaguesSeasonData season { get; private set; }

        public LeaguesRateLimitData rateLimits { get; private set; }

        /// <summary>
        /// Per-interval stats keyed by interval id, replaced on every parsed bucket response.
        /// </summary>
        public Dictionary<int, PlayerIntervalStats> seasonProgress { get; private set; }

        public Dictionary<string, Rewards> intervalRewards { get; private set; }

        public Rewards seasonRewards { get; private set; }

        private bool haveReadFtueStatusFromStorage = false;
        private bool internalShowFtue;
        public bool showFtue { 
            // Reads the completion flag from storage on first access and caches the inverse. Later
            // writes to that storage key, such as the reset in SetBucketData, do not change the
            // value this returns.
            get
            {
                if (!haveReadFtueStatusFromStorage)
                {
                    internalShowFtue = !LocalStorage.instance.GetBoolForUser(LeaguesIsDoneWithFtue);
                    haveReadFtueStatusFromStorage = true;
                }
                return internalShowFtue;
            }
        }

        /// <summary>
        /// True when the user has stats to show for an interval they have not yet acknowledged. A
        /// PlacedInTier user needs at least two progress entries, and a NeedToPlayAHand user needs
        /// one. For example, last viewed interval 3 with current interval 4 gives true, and the
        /// same interval id with a different season number also gives true.
        /// </summary>
        public bool showNewIntervalFlow
        {
            get
            {
                if (interval == null)
                {
                    return false;
                }

                if (currentUserStatus != UserStatus.PlacedInTier &&
                     currentUserStatus != UserStatus.NeedToPlayAHand)
                {
                    return false;
                }

                if (currentTier == NoTier && targetTier == NoTier)
                {
                    return false;
                }

                if (season == null || seasonProgress == null)
                {
                    return false;
                }

                int minimumSeasonProgressEntryNeeded = 1;

                if (currentUserStatus == UserStatus.PlacedInTier)
                {
                    minimumSeasonProgressEntryNeeded = 2;
                }

                if (seasonProgress.Count < minimumSeasonProgressEntryNeeded)
                {
                    return false;
                }

                // UpdateLastViewedInterval stores the current interval and season, which makes
                // this false until either one changes.
                return lastViewedInterval != interval.intervalId || seasonOfLastViewedInterval != season.seasonNumber;
            }
        }

        /// <summary>
        /// True when the last bucket response carried season performance data and an id that the
        /// user has not acknowledged. UpdateLastViewedSeasonPerformanceId stores the id and turns
        /// this off.
        /// </summary>
        public bool showEndOfSeasonFlow
        {
            get
            {
                
                if (seasonPerformance == null || seasonPerformance.Count == 0 || seasonPerformanceId == NoSeasonId)
                {
                    return false;
                }

                return seasonPerformanceId != lastViewedSeasonPerformanceId;
            }
        }

        /// <summary>
        /// The season leaderboard
        /// </summary>
        public Dictionary<int, PlayerIntervalStats> seasonPerformance { get; private set; }

        /// <summary>
        /// Current state of the user within the Leagues system
        /// </summary>
        public UserStatus currentUserStatus { get; private set; }

        /// <summary>
        /// Max size of the bucket
        /// </summary>
        public int maxBucketSize { get; private set; }

        /// <summary>
        /// The bucket leaderboard
        /// </summary>
        public LeaguesLeaderboard bucketLeaderboard { get; private set; }

        /// <summary>
        /// The friends leaderboard
        /// </summary>
        public LeaguesLeaderboard friendsLeaderboard { get; private set; }

        #endregion

        #region PublicTypesAndEnums

        /// <summary>
        /// Server error codes read from the error key. Negative values are errors and 0 means none.
        /// SetUserStatusFromError maps each code to a UserStatus, and unknown values are rejected.
        /// </summary>
        private enum Error
        {
            UserNotInLeaguesExperiments = -1,
            LeaguesRelatedFeaturesNotInitialized = -2,
            SeasonConfigurationIsNull = -3,
            RateLimiterTriggered = -4,
            FailedToGetTier = -5,
            GameServerciesNotEnabled = -6,
            UserLevelTooLow = -7,
            UserHasOptedOut = -8,
            None = 0
        }

        /// <summary>
        /// Server flag codes read from the flag key. NeedMoreInfo (0) is resolved differently per
        /// endpoint in SetUserStatusFromFlag.
        /// </summary>
        private enum Flag
        {
            IsNewUser = -1,
            CalculatingUserTier = -2,
            NeedToPlayAHand = -3,
            InPostseason = -4,

            UserOptedOut = -8,
            PlacedInTier = 1,

            NeedMoreInfo = 0
        }

        /// <summary>
        /// Client-side status. The first six members mirror the flags, NeedMoreInfo is the
        /// unresolved state, and the remaining members come from error codes. The error-derived
        /// states and UserOptedOut block later flag updates.
        /// </summary>
        public enum UserStatus
        {
            IsNewUser,
            CalculatingUserTier,
            NeedToPlayAHand,
            InPostseason,

            UserOptedOut,
            PlacedInTier,

            NeedMoreInfo,
            UserNotInExperiment,
            BackendFeaturesNotInitialized,
            SeasonConfigurationIsNull,
            RateLimiterTriggered,
            FailedToGetTier,
            GameServicesNotEnabled,
            UserLevelTooLow
        }

        /// <summary>
        /// Identifies which request finished, so CompleteEndpointUpdate knows which pending request
        /// to clear and SetUserStatusFromFlag can resolve NeedMoreInfo.
        /// </summary>
        public enum LeaguesEndpoint
        {
            GetConfig = 0,
            GetBucket = 1,
            GetFriendsLB = 2
        }

        /// <summary>
        /// Controls how UpdateData schedules requests. Startup sends after no delay, PlayAHand
        /// waits the play-a-hand delay, IntermediateState adds request backoff, and Periodic is
        /// refused until the unified update time has passed.
        /// </summary>
        private enum UpdateReason
        {
            Startup = 0,
            IntermediateState = 1,
            PlayAHand = 2,
            Periodic = 3
        }

        /// <summary>
        /// Atlas and sprite names that locate a tier badge image; GetImageForSubTierData builds it.
        /// </summary>
        public class BadgeImageData
        {
            public string atlas;

            public string sprite;
        }

        public delegate void UserStatusChangedHandler(UserStatus newUserStatus);

        public delegate void BucketLeaderboardChangedHandler();

        public delegate void FriendLeaderboardChangedHandler();

        /// <summary>
        /// Receives the rules text for a season; several callbacks for one season may be chained
        /// into one delegate.
        /// </summary>
        public delegate void SweepstakesRulesCallback(string sweepstakesRules);

        #endregion

        #region IntervalParsing

        /// <summary>
        /// Builds the interval from strict reads of its id, time remaining and start and end times.
        /// The times are Unix seconds, cast through ulong to double for FromUnixTimeInSeconds. Null
        /// data is logged and replaced with an empty dictionary before the reads.
        /// </summary>
        private LeaguesInterval ParseIntervalFromConfig(CheckableDictionary data)
        {
            if (data == null)
            {
                Singleton<Log>.instance.Error("Passed null data in ParseInterval in LeaguesFeature");
                data = new CheckableDictionary();
            }

            int intervalId = data.GetIntStrict(IntervalIdKey);
            ulong timeRemaining = data.GetUnsignedIntStrict(IntervalTimeRemainingKey);
            long intervalStart = data.GetLongStrict(IntervalStartDateKey);
            System.DateTime intervalStartDate = ExtensionMethods.FromUnixTimeInSeconds((double) (ulong) intervalStart);
            long intervalEnd = data.GetLongStrict(IntervalEndDateKey);
            System.DateTime intervalEndDate = ExtensionMethods.FromUnixTimeInSeconds((double) (ulong) intervalEnd);

            LeaguesInterval interval = new LeaguesInterval(intervalId, intervalStartDate, intervalEndDate, timeRemaining);

            return interval;
        }

        #endregion

        #region PublicPropertiesAndMethods

        /// <summary>
        /// Tears down in order: it removes the socket handler, stops following session changes,
        /// drops the table listeners, disposes pending requests and cancels every delayed callback
        /// registered with this object as requester. The last step keeps timers from
        /// ScheduleSwitchToCalculatingState, PeriodicUpdate and UpdateData from firing after
        /// disposal.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            SmartfoxSession session = SmartfoxConnectionManager.instance.activeSession;
            if(session != null)
            {
                session.RemoveResponseHandler("leaguesUserInfo", OnLeaguesUserInfoResponse);
            }

            SmartfoxConnectionManager.instance.newActiveSession -= OnNewSmartfoxSession;

            TurnOffUpdateListeners();
            if (currentGetBucketRequest != null)
            {
                currentGetBucketRequest.Dispose();
                currentGetBucketRequest = null;
            }
            if (currentGetFriendsLbRequest != null)
            {
                currentGetFriendsLbRequest.Dispose();
                currentGetFriendsLbRequest = null;
            }

            if (optInOutRequest != null)
            {
                optInOutRequest.Dispose();
                optInOutRequest = null;
            }

            // Every InvokeAfterDelay in this class passes this as the requester, so this one call
            // cancels all of them.
            CasinoUtility.CancelInvokeByRequester(this);
            base.Dispose(disposing);
        }

        protected override void Init()
        {
            // Created before the handler is registered, because OnLeaguesUserInfoResponse clears
            // and fills this dictionary.
            tablePlayerInformation = new Dictionary<int, LeaguesPlayerTableInfo>();

            PokerSession session = SmartfoxConnectionManager.instance.activeSession as PokerSession;
            bool success = RegisterForLeaguesUserInfo(session);

            // Without an active PokerSession, initialization finishes as failed at once. It
            // neither subscribes to session changes nor calls base.Init.
            if (success)
            {
                SmartfoxConnectionManager.instance.newActiveSession += OnNewSmartfoxSession;
                base.Init();
            }
            else
            {
                FinishInitialization(success);
            }
        }

        /// <summary>
        /// Moves the leaguesUserInfo handler from the old session to the new one. Sessions that are
        /// not PokerSession cast to null and are skipped.
        /// </summary>
        void OnNewSmartfoxSession(SmartfoxSession oldSession, SmartfoxSession newSession)
        {
            PokerSession oldPokerSession = oldSession as PokerSession;
            PokerSession newPokerSession = newSession as PokerSession;

            if (oldPokerSession != null)
            {
                UnregisterForLeaguesUserInfo(oldPokerSession);
            }

            if (newPokerSession != null)
            {
                RegisterForLeaguesUserInfo(newPokerSession);
            }
        }

        /// <summary>
        /// The config request that the base Ajax feature sends; HandleSuccess parses its response.
        /// </summary>
        protected override AjaxRequest GetRequest()
        {
            return new GetLeaguesConfigRequest();
        }

        protected override bool ValidateResponse(AjaxResponse response)
        {
            // Rejects a response that is unsuccessful or has null or empty data, logging the
            // failure before returning false.
            if(!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                Singleton<Log>.instance.Error("Leagues Feature failed to initialize with valid GetConfig response");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Any failed config request finishes initialization as failed.
        /// </summary>
        protected override void HandleFailure(AjaxResponse response)
        {
            FinishInitialization(false);
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            CheckableDictionary configData = response.responseData;

            // The error is mapped to a status before the flag is read, so an error-derived status
            // blocks the flag mapping that follows.
            int errorInt = configData.GetInt(ResponseKeyError);
            SetUserStatusFromError((Error) errorInt, LeaguesEndpoint.GetConfig);

            // Only opted-out (-8) and level-too-low (-7) among the negative errors continue. For
            // example, -5 (failed to get tier) ends initialization as failed, while -8 and 0 go on
            // to flag parsing.
            if (errorInt < 0 && errorInt != (int) Error.UserHasOptedOut && errorInt != (int) Error.UserLevelTooLow)
            {
                Singleton<Log>.instance.Warning("Leagues Feature Initialization encountered Error={0}", errorInt);
                FinishInitialization(false);
                return;
            }

            showFriendLeaderboardDuringBufferInterval = configData.GetBool(ResponseKeyBufferIntervalFriendLeaderboardEnabled);

            int flagInt = configData.GetInt(ResponseKeyFlag);
            // An unknown flag value makes SetUserStatusFromFlag return false, which fails
            // initialization.
            bool flagParsed = SetUserStatusFromFlag((Flag) flagInt, LeaguesEndpoint.GetConfig);
            if (!flagParsed)
            {
                Singleton<Log>.instance.Warning("Leagues Feature Initialization unable to parse flag={0}", flagInt);
                FinishInitialization(false);
                return;
            }

            // These statuses finish initialization as successful without parsing tiers, interval,
            // season or rate limits, so those properties stay null for such users.
            if (currentUserStatus == UserStatus.UserOptedOut ||
                 currentUserStatus == UserStatus.UserNotInExperiment ||
                 currentUserStatus == UserStatus.UserLevelTooLow ||
                 currentUserStatus == UserStatus.RateLimiterTriggered ||
                 currentUserStatus == UserStatus.GameServicesNotEnabled ||
                 currentUserStatus == UserStatus.SeasonConfigurationIsNull ||
                 currentUserStatus == UserStatus.BackendFeaturesNotInitialized)
            {
                //these are all failures, but still get marked as init success.
                if (currentUserStatus == UserStatus.UserLevelTooLow)
                {
                    // Turning listeners off and back on resets the registration guard.
                    // TurnOnUpdateListeners then subscribes only the level-up event, because the
                    // status is UserLevelTooLow.
                    TurnOffUpdateListeners();
                    TurnOnUpdateListeners();
                }
                FinishInitialization(true);
                return;
            }

            // Tiers are parsed first because ParseTierIntervalRewards checks the reward array
            // lengths against subTiers.Count and writes rewards into each tier; a length mismatch
            // fails initialization.
            subTiers = ParseTierDescriptions(configData, ResponseKeyTierData);
            bool loadSuccess = ParseTierIntervalRewards(configData);
            if (!loadSuccess)
            {
                FinishInitialization(false);
                return;
            }
            // Interval, season and rate limits must be set before UpdateData. The request
            // completions that follow read rateLimits through CheckStatusForNextUpdate, and
            // SetBucketData needs interval to schedule the calculating switch.
            interval = ParseIntervalFromConfig(configData);
            ParseSeasonDetails(configData);
            ParseRateLimitData(configData);
            UpdateData(UpdateReason.Startup);

            eliteUserCount = configData.GetInt(ResponseKeyEliteUserCount);

            legalFinePrintBySeasonId = configData.GetDictionaryCheckable<CheckableDictionary>(ResponseKeyLegalFinePrint);

            ILocalStorage localStorage = LocalStorage.instance;
            // Storage defaults of -1 differ from any real interval id or season number, so
            // showNewIntervalFlow treats a user with nothing stored as not having seen the current
            // interval.
            this.lastViewedInterval = localStorage.GetIntForUser(LastSeenIntervalStorageKey, -1);
            this.seasonOfLastViewedInterval = localStorage.GetIntForUser(SeasonForLastSeenIntervalStorageKey, -1);
            this.lastViewedSeasonPerformanceId = localStorage.GetIntForUser(LastSeenSeasonStorageKey, -1);

            CheckableDictionary localNotifData = configData.GetDictionaryCheckable<CheckableDictionary>(ResponseKeyLocalNotif);
            // Notification settings are parsed only when the server sent a non-empty notification
            // dictionary; otherwise the notification fields keep their defaults.
            if (localNotifData.Count > 0) {
                ParseLocalNotificationConfigData (localNotifData);
            }

            FinishInitialization(true);

            // With GetConfig, CompleteEndpointUpdate returns at once. The next-update scheduling
            // comes from the completions of the two requests that UpdateData started above.
            CompleteEndpointUpdate(LeaguesEndpoint.GetConfig);
        }

        /// <summary>
        /// A failed bucket request still completes its endpoint. Otherwise currentGetBucketRequest
        /// would stay set and CompleteEndpointUpdate would never finish the update cycle.
        /// </summary>
        void HandleFailedGetBucketResponse(AjaxResponse response)
        {
            string reasonString = string.Empty;
            if(response.responseData != null)
            {
                reasonString = response.responseData.GetString(ResponseKeyError, string.Empty);
            }

            // The reason text comes from the response's error field, or stays empty when the
            // response has no data.
            Singleton<Log>.instance.Error("Failed to retrieve GetBucket in LeaguesFeature.cs with error={0}", reasonString, ChannelName, "Leagues", "GetBucket");
            CompleteEndpointUpdate(LeaguesEndpoint.GetBucket);
        }

        void HandleSuccessfulGetBucketResponse(AjaxResponse response)
        {
            SetBucketData(response.responseData);
            CompleteEndpointUpdate(LeaguesEndpoint.GetBucket);
        }

        /// <summary>
        /// Like the bucket failure path, this clears the friends request so the cycle can finish
        /// even though no data arrived.
        /// </summary>
        void HandleFailedFriendsLeaderboardResponse(AjaxResponse response)
        {
            string reasonString = string.Empty;
            if (response.responseData != null)
            {
                reasonString = response.responseData.GetString(ResponseKeyError, string.Empty);
            }

            Singleton<Log>.instance.Error("Failed to retrieve FriendsLeaderboard in LeaguesFeature.cs with error={0}", reasonString, ChannelName, "Leagues", "FriendsLeaderboard");
            CompleteEndpointUpdate(LeaguesEndpoint.GetFriendsLB);
        }

        void HandleSuccessfulFriendsLeaderboardResponse(AjaxResponse response)
        {
            SetFriendsLeaderboardData(response.responseData);
            CompleteEndpointUpdate(LeaguesEndpoint.GetFriendsLB);
        }

        /// <summary>
        /// Only rate limiting, opt-out and level-too-low make the leaderboard parsers change status
        /// and return early; the endpoint argument is used only in the log message.
        /// </summary>
        private bool ShouldUpdateUserStatusForAjaxErrors(LeaguesEndpoint endpoint)
        {
            if (latestError == Error.RateLimiterTriggered ||
                 latestError == Error.UserHasOptedOut ||
                 latestError == Error.UserLevelTooLow)
            {
                Singleton<Log>.instance.Warning("Leagues Ajax Error for endpoint={0}. latestError={1}", endpoint, latestError);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the display name for a tier
        /// </summary>
        /// <param name="subTierIndex">The index of the tier</param>
        /// <returns>The display name</returns>
        public string GetDisplayNameForSubTier(int subTierIndex, bool forPreviousSeason)
        {
            // A negative index or an index past the chosen list logs an error and returns an empty
            // string instead of throwing.
            if (subTierIndex < 0)
            {
                Singleton<Log>.instance.Error("Invalid sub tier index {0}", subTierIndex);
                return string.Empty;
            }

            // Chooses previousSeasonSubTiers for previous-season lookups, which stays null until a
            // bucket response carries previous-season tiers.
            List<LeaguesSubTierData> subTiersToLook = forPreviousSeason ? previousSeasonSubTiers : subTiers;

            if (subTiersToLook == null || subTierIndex >= subTiersToLook.Count)
            {
                Singleton<Log>.instance.Error("No sub tier available for index {0}", subTierIndex);
                return string.Empty;
            }

            return subTiersToLook[subTierIndex].displayName;
        }

        /// <summary>
        /// Get the sprite info for a specified tier
        /// </summary>
        /// <param name="subTierIndex">The index of the tier</param>
        /// <returns>The badge atlas name and sprite name paired in a BadgeImageData</returns>
        public BadgeImageData GetImageForSubTier(int subTierIndex, bool isElite)
        {
            // This overload always uses the current season's tiers.
            return GetImageForSubTier(subTierIndex, isElite, false);
        }

        public BadgeImageData GetImageForSubTier(int subTierIndex, bool isElite, bool forPreviousSeason)
        {

            List<LeaguesSubTierData> subTiersToLook = forPreviousSeason ? previousSeasonSubTiers : subTiers;

            return GetImageForSubTier(subTierIndex, isElite, ref subTiersToLook);
            
        }

        /// <summary>
        /// Returns the badge image of a specific subTierIndex if the list of subTiers exist (only for getting the previous season badges)
        /// </summary>
        /// <param name="subTiers">the pass in list shouldn't be null</param>
        BadgeImageData GetImageForSubTier(int subTierIndex, bool isElite, ref List<LeaguesSubTierData> subTiers)
        {
            // The ref parameter hides the subTiers property within this method and is only read.
            // Null or out-of-range input logs an error and returns null.
            if (subTiers == null)
            {
                Singleton<Log>.instance.Error("Trying to get subTierIndex={0} from null subTiers", subTierIndex);
                return null;
            }

            if (subTierIndex < 0 || subTierIndex >= subTiers.Count)
            {
                Singleton<Log>.instance.Error("Trying to get badge image for invalid subTierIndex={0} and subTiers.Count={1}", subTierIndex, subTiers.Count, ChannelName, "Leagues", "BadgeImage");
                return null;
            }

            LeaguesSubTierData tierData = subTiers[subTierIndex];
            return GetImageForSubTierData(tierData, isElite);
        }

        /// <summary>
        /// Elite status here comes from previousSubTierIndex and previousRank, matching
        /// isUserElite's use of the previous interval. With the default NoRank, IsRankElite returns
        /// false.
        /// </summary>
        public BadgeImageData GetImageForSubTier(bool forPreviousSeason, int subTierIndex, int rank = NoRank, int previousSubTierIndex = NoTier, int previousRank = NoRank)
        {
            List<LeaguesSubTierData> subTiersToLook = forPreviousSeason ? previousSeasonSubTiers : subTiers;

            if (subTierIndex < 0 || subTierIndex >= subTiersToLook.Count)
            {
                Singleton<Log>.instance.Error("Trying to get badge image for invalid subTierIndex={0} and subTiers.Count={1}", subTierIndex, subTiersToLook.Count, ChannelName, "Leagues", "BadgeImage");
                return null;
            }

            var tierData = subTiersToLook[subTierIndex];

            bool isElite = IsRankElite(previousSubTierIndex, previousRank, forPreviousSeason);
            return GetImageForSubTierData(tierData, isElite);
        }

        /// <summary>
        /// Builds the badge for one of the user's intervals. For example, intervalId 3 takes its
        /// tier from seasonProgress[3] and its elite check from seasonProgress[2], when that entry
        /// exists and has stats.
        /// </summary>
        public BadgeImageData GetImageForUserInterval(int intervalId, bool forPreviousSeason)
        {
            if (seasonProgress == null)
            {
                Singleton<Log>.instance.Error("Trying to get badge image for user without season progress", ChannelName, "Leagues", "BadgeImage");
                return null;
            }

            // An entry whose statsExist is false also logs an error and returns null, because its
            // tier and rank were never parsed.
            if (!seasonProgress.ContainsKey(intervalId) || !seasonProgress[intervalId].statsExist)
            {
                Singleton<Log>.instance.Error("Trying to get badge image for invalid intervalId={0}", intervalId, ChannelName, "Leagues", "BadgeImage");
                return null;
            }

            PlayerIntervalStats userIntervalProgress = seasonProgress[intervalId];
            int tier = userIntervalProgress.tier;
            int rank = userIntervalProgress.rank;
            int previousIntervalTier = NoTier;
            int previousIntervalRank = NoRank;

            if (seasonProgress.ContainsKey(intervalId - 1))
            {
                PlayerIntervalStats previousIntervalProgress = seasonProgress[intervalId - 1];
                if (previousIntervalProgress.statsExist)
                {
                    previousIntervalTier = previousIntervalProgress.tier;
                    previousIntervalRank = previousIntervalProgress.rank;
                }
            }

            return GetImageForSubTier(forPreviousSeason, tier, rank, previousIntervalTier, previousIntervalRank);
        }

        /// <summary>
        /// A rank is elite only in the highest index of the chosen tier list, below that season's
        /// elite count. For example, with 6 tiers and eliteUserCount 10, tier 5 with rank 9 is
        /// elite, while rank 10 or tier 4 is not.
        /// </summary>
        private bool IsRankElite(int tierIndex, int rank, bool inPreviousSeason)
        {
            var subTiersToLook = inPreviousSeason ? previousSeasonSubTiers : subTiers;
            var eliteUserCountToLook = inPreviousSeason ? previousSeasonEliteUserCount : eliteUserCount;

            return rank != NoRank && tierIndex == (subTiersToLook.Count - 1) && rank < eliteUserCountToLook;
        }

        /// <summary>
        /// The sprite name joins the tier name, the configured separator and either the elite
        /// suffix or the tier's Roman numeral suffix. For example, name "gold" with separator "_"
        /// and suffix "II" gives "gold_II".
        /// </summary>
        private BadgeImageData GetImageForSubTierData(LeaguesSubTierData tierData, bool isElite) {

            if (tierData == null)
            {
                Singleton<Log>.instance.Error("Trying to get badge image for null tierData", ChannelName, "Leagues", "BadgeImage");
                return null;
            }

            BadgeImageData imageInfo = new BadgeImageData();
            imageInfo.atlas = LeaguesConfig.instance.badgeImageAtlas;

            if(isElite)
            {
                imageInfo.sprite = string.Format("{0}{1}{2}",
                                                 tierData.tierName,
                                                 LeaguesConfig.instance.tierImageNameSeparater,
                                                 LeaguesConfig.instance.eliteImageSuffix);
            }
            else
            {
                imageInfo.sprite = string.Format("{0}{1}{2}",
                                                 tierData.tierName,
                                                 LeaguesConfig.instance.tierImageNameSeparater,
                                                 tierData.tierSuffix);
            }

            return imageInfo;
        }

        /// <summary>
        /// Starts an opt in or opt out request and replaces any stored request and handler. The
        /// same method receives both the success and the failure callbacks, and validation passes
        /// only when response.success is true.
        /// </summary>
        public void OptInOut(bool state, AjaxResponseHandler optInOutHandler) {
            string action = OptOutAction;

            if (state) {
                action = OptInAction;
            }

            optInOutRequest = new SetOptInOutRequest(action);
            this.optInOutHandler = optInOutHandler;
            optInOutRequest.Send(ValidateOptInOutResponse, HandleOptInOutResponse, HandleOptInOutResponse);
        }

        public void ResetOptInOutHandler() {
            optInOutHandler = null;
        }

        private bool ValidateOptInOutResponse(AjaxResponse response) {
            if (response == null || !response.success) {
                return false;
            }

            return true;
        }

        private void HandleOptInOutResponse(AjaxResponse response) {
            // The caller's handler runs once and is then cleared, so a later response cannot reach
            // it.
            if (optInOutHandler != null) {
                optInOutHandler(response);
                ResetOptInOutHandler();
            }

            optInOutRequest = null;

            // A successful change triggers RefreshFeature, which lets the status pick up the new
            // opt state.
            if (response.success) {
                RefreshFeature();
            }
        }

        #endregion

        #region PrivateParsingMethods

        /// <summary>
        /// Maps a server error to a status and returns false only for unknown codes. Error.None
        /// normally leaves the status as it is. For an opted-out user, though, None moves the
        /// status to NeedMoreInfo, which is not a blocking status, so the flag mapping that follows
        /// can set the real status.
        /// </summary>
        private bool SetUserStatusFromError(Error error, LeaguesEndpoint endpoint)
        {
            UserStatus newStatus = currentUserStatus;

            switch (error)
            {
                case Error.FailedToGetTier:
                    {
                        newStatus = UserStatus.FailedToGetTier;
                        break;
                    }

                case Error.GameServerciesNotEnabled:
                    {
                        newStatus = UserStatus.GameServicesNotEnabled;
                        break;
                    }

                case Error.LeaguesRelatedFeaturesNotInitialized:
                    {
                        newStatus = UserStatus.BackendFeaturesNotInitialized;
                        break;
                    }

                case Error.None:
                    {
                        if (currentUserStatus == UserStatus.UserOptedOut)
                        {
                            newStatus = UserStatus.NeedMoreInfo;
                        }
                        else
                        {
                            return true;
                        }
                        break;
                    }

                case Error.RateLimiterTriggered:
                    {
                        newStatus = UserStatus.RateLimiterTriggered;
                        break;
                    }

                case Error.SeasonConfigurationIsNull:
                    {
                        newStatus = UserStatus.SeasonConfigurationIsNull;
                        break;
                    }

                case Error.UserHasOptedOut:
                    {
                        newStatus = UserStatus.UserOptedOut;
                        break;
                    }

                case Error.UserLevelTooLow:
                    {
                        newStatus = UserStatus.UserLevelTooLow;
                        break;
                    }

                case Error.UserNotInLeaguesExperiments:
                    {
                        newStatus = UserStatus.UserNotInExperiment;
                        break;
                    }
                default:
                    {
                        Singleton<Log>.instance.Error("Leagues Feature: Unknown error received from server, error={0}", error, ChannelName, "Leagues", "UserStatus");
                        return false;
                    }
            }

            // A status change resets the PlayAHand guard and notifies subscribers; an unchanged
            // status raises no event.
            if (currentUserStatus != newStatus)
            {
                hasSentPlayAHandUpdate = false;

                currentUserStatus = newStatus;

                if (UserStatusChanged != null)
                {
                    UserStatusChanged(newStatus);
                }
            }

            return true;
        }

        private bool SetUserStatusFromFlag(Flag flag, LeaguesEndpoint endpoint)
        {
            // Error-derived statuses and UserOptedOut win over any flag. The method leaves them
            // and returns true, so callers do not treat this as a parse failure.
            if (currentUserStatus == UserStatus.UserOptedOut ||
                 currentUserStatus == UserStatus.UserNotInExperiment ||
                 currentUserStatus == UserStatus.UserLevelTooLow ||
                 currentUserStatus == UserStatus.RateLimiterTriggered ||
                 currentUserStatus == UserStatus.GameServicesNotEnabled ||
                 currentUserStatus == UserStatus.SeasonConfigurationIsNull ||
                 currentUserStatus == UserStatus.BackendFeaturesNotInitialized)
            {
                //these statuses outweigh the user status from flag, so don't bother updating the status and just let it be
                Singleton<Log>.instance.Channel(Channel, "Tried to set currentUserStatus to flag={0}, but current user status={1}", flag, currentUserStatus);
                return true;
            }

            UserStatus newStatus = currentUserStatus;
            switch (flag)
            {
                case Flag.IsNewUser:
                    {
                        newStatus = UserStatus.IsNewUser;
                        break;
                    }

                case Flag.CalculatingUserTier:
                    {
                        newStatus = UserStatus.CalculatingUserTier;
                        break;
                    }

                case Flag.NeedToPlayAHand:
                    {
                        newStatus = UserStatus.NeedToPlayAHand;
                        break;
                    }

                case Flag.InPostseason:
                    {
                        newStatus = UserStatus.InPostseason;
                        break;
                    }

                case Flag.UserOptedOut:
                    {
                        newStatus = UserStatus.UserOptedOut;
                        break;
                    }

                case Flag.PlacedInTier:
                    {
                        newStatus = UserStatus.PlacedInTier;
                        break;
                    }

                // NeedMoreInfo means placed in a tier when it comes from the bucket endpoint and
                // stays NeedMoreInfo from config. From the friends endpoint it changes nothing.
                case Flag.NeedMoreInfo:
                    {
                        if (endpoint == LeaguesEndpoint.GetBucket)
                        {
                            newStatus = UserStatus.PlacedInTier;
                        }
                        else if (endpoint == LeaguesEndpoint.GetConfig)
                        {
                            newStatus = UserStatus.NeedMoreInfo;
                        }
                        else
                        {
                            return true;
                        }

                        break;
                    }

                default:
                    {
                        Singleton<Log>.instance.Error("Leagues Feature: Unknown flag received from server, flag={0}", flag, ChannelName, "Leagues", "UserStatus");
                        return false;
                    }
            }

            // Only a real change resets hasSentPlayAHandUpdate and raises UserStatusChanged, so
            // repeated responses with the same flag fire no event.
            if (currentUserStatus != newStatus)
            {
                Singleton<Log>.instance.Channel(Channel, "Updating status={0} to newStatus={1}", currentUserStatus, newStatus);
                hasSentPlayAHandUpdate = false;

                currentUserStatus = newStatus;

                if (UserStatusChanged != null)
                {
                    UserStatusChanged(newStatus);
                }
            }

            return true;
        }

        /// <summary>
        /// Records the current interval and its season as acknowledged, both in per-user storage
        /// and in the fields that showNewIntervalFlow compares. With no interval, the stored
        /// interval key is deleted and the field becomes -1, while the season key is left as it
        /// was.
        /// </summary>
        public void UpdateLastViewedInterval()
        {
            if (interval == null) {
                LocalStorage.instance.DeleteKeyForUser(LastSeenIntervalStorageKey);
                lastViewedInterval = NoTier;
            } else {
                LocalStorage.instance.SetIntForUser(LastSeenIntervalStorageKey, interval.intervalId);
                lastViewedInterval = interval.intervalId;

                if (season != null)
                {
                    LocalStorage.instance.SetIntForUser(SeasonForLastSeenIntervalStorageKey, season.seasonNumber);
                    seasonOfLastViewedInterval = season.seasonNumber;
                }
                else
                {
                    // Without season data, the season marker is stored as -1 so that it matches
                    // the missing-season case on the next launch.
                    LocalStorage.instance.SetIntForUser(SeasonForLastSeenIntervalStorageKey, NoTier);
                    seasonOfLastViewedInterval = NoTier;
                }
            }
        }

        /// <summary>
        /// Stores the current season performance id as seen, which makes showEndOfSeasonFlow false
        /// until a different id arrives.
        /// </summary>
        public void UpdateLastViewedSeasonPerformanceId()
        {
            lastViewedSeasonPerformanceId = seasonPerformanceId;
            LocalStorage.instance.SetIntForUser(LastSeenSeasonStorageKey, seasonPerformanceId);
        }

        /// <summary>
        /// Requires a non-null interval, which it dereferences. The time remaining is converted to
        /// milliseconds. For example, 2700 s gives 2700000 ms and a switch is scheduled; 7200 s
        /// gives 7200000 ms, which exceeds 3600000, so nothing is scheduled.
        /// </summary>
        public void ScheduleSwitchToCalculatingState()
        {
            long millisecondsRemaining = (long) interval.timeRemainingInSeconds * 1000;

            //only schedule if there is one hour left.
            if (millisecondsRemaining > 3600000)
            {
                Singleton<Log>.instance.Channel(Channel, "Receieved a getBucket with millisecondsRemaining={0}. Not scheduling an automatic switch to calculating", millisecondsRemaining);
                return;
            }

            hasScheduledCalculatingStateSwitchover = true;
            // Captures the interval object so the delayed switch only applies if the same interval
            // is still current when it fires.
            LeaguesInterval userInterval = interval;
            Singleton<Log>.instance.Channel(Channel, "Scheduling an automatic switch to calculating state. millisecondsInFuture={0}", millisecondsRemaining);
            CasinoUtility.InvokeAfterDelay(this, (int) millisecondsRemaining, delegate
            {
                hasScheduledCalculatingStateSwitchover = false;
                // The status is set directly rather than through the flag mapping, so
                // hasSentPlayAHandUpdate is not reset here. CheckStatusForNextUpdate then starts
                // the calculating-state polling.
                if (currentUserStatus == UserStatus.PlacedInTier && interval == userInterval)
                {
                    currentUserStatus = UserStatus.CalculatingUserTier;
                    if (UserStatusChanged != null)
                    {
                        UserStatusChanged(currentUserStatus);
                    }

                    CheckStatusForNextUpdate();
                }
            });
        }

        /// <summary>
        /// Clears the finished endpoint's pending request and returns until the other endpoint has
        /// also finished. After that it re-arms table listeners unless the user is calculating, or
        /// is in postseason without the buffer-interval friends leaderboard. Then it ends the
        /// update cycle and schedules the next one.
        /// </summary>
        private void CompleteEndpointUpdate(LeaguesEndpoint endpointComplete)
        {
            switch (endpointComplete)
            {
                case LeaguesEndpoint.GetConfig:
                    {
                        // Config completion has no pending request to clear and does not schedule
                        // anything from here.
                        return;
                    }
                case LeaguesEndpoint.GetBucket:
                    {
                        currentGetBucketRequest = null;
                        break;
                    }

                case LeaguesEndpoint.GetFriendsLB:
                    {
                        currentGetFriendsLbRequest = null;
                        break;
                    }

                default:
                    {
                        Singleton<Log>.instance.Warning("Unsupported LeaguesEndpoint found in CompleteUpdate: endpointComplete={0}", endpointComplete);
                        break;
                    }
            }

            if (currentGetBucketRequest != null || currentGetFriendsLbRequest != null)
            {
                return;
            }

            if (currentUserStatus != UserStatus.CalculatingUserTier)
            {
                // For example, in InPostseason with the buffer flag false the listeners stay off,
                // while with the flag true they are turned on.
                if (currentUserStatus != UserStatus.InPostseason || showFriendLeaderboardDuringBufferInterval)
                {
                    TurnOnUpdateListeners();
                }
            }

            isUpdateInProgress = false;
            // The periodic throttle in IsPastMainUpdateLimit counts from this moment, so the time
            // spent waiting on the requests does not count.
            lastDataUpdateTimeUtc = System.DateTime.UtcNow;

            CheckStatusForNextUpdate();
        }

        private void TurnOnUpdateListeners()
        {
            // A level-too-low user only listens for level-ups; everyone else listens for the three
            // hand-result events. Because of the guard, switching between these sets needs
            // TurnOffUpdateListeners first.
            if (!hasRegisteredForUpdates)
            {
                if (currentUserStatus == UserStatus.UserLevelTooLow)
                {
                    TableState.UserLevelledUp += OnUserLevelledUp;
                }
                else
                {
                    TableState.PlayerWonByDefault += OnDefaultWin;
                    TableState.HandWon += OnHandWon;
                    TableState.TournamentOver += OnTournamentOver;
                }

                hasRegisteredForUpdates = true;
            }
        }

        private void TurnOffUpdateListeners()
        {
            if (hasRegisteredForUpdates)
            {
                // Removes all four handlers whichever set was added; removing a delegate that is
                // not subscribed leaves a C# event unchanged.
                TableState.PlayerWonByDefault -= OnDefaultWin;
                TableState.HandWon -= OnHandWon;
                TableState.TournamentOver -= OnTournamentOver;
                TableState.UserLevelledUp -= OnUserLevelledUp;

                hasRegisteredForUpdates = false;
            }
        }

        /// <summary>
        /// Chooses the next refresh from the current status. Calculating and postseason either poll
        /// periodically, when the buffer friends leaderboard is on, or wait a random time between
        /// the rate limit bounds. PlacedInTier polls periodically, and any other status schedules
        /// nothing.
        /// </summary>
        private void CheckStatusForNextUpdate()
        {
            switch (currentUserStatus)
            {
                case UserStatus.CalculatingUserTier:
                case UserStatus.InPostseason:
                    if (showFriendLeaderboardDuringBufferInterval)
                    {
                        PeriodicUpdate();
                    }
                    else
                    {
                        int waitTime = 0;

                        if (lastUpdateReason == UpdateReason.IntermediateState)
                        {
                            break;
                        }

                        int waitSeconds = rateLimits.minimumWaitTimeInSeconds;
                        int maxWaitSeconds = rateLimits.maximumWaitTimeInSeconds;
                        // Unity's integer Random.Range excludes the maximum. For example, bounds
                        // of 60 and 120 give a wait of 60 to 119 seconds, converted to
                        // milliseconds below.
                        waitTime = Random.Range(waitSeconds, maxWaitSeconds);
                        long waitMilliseconds = waitTime * 1000;

                        CasinoUtility.InvokeAfterDelay(this, waitMilliseconds,
                                                       delegate
                                                       {
                                                           // The state is checked again when the timer fires.
                                                           // Postseason refreshes the whole feature, while
                                                           // calculating re-requests the leaderboards with
                                                           // backoff.
                                                           if (lastUpdateReason == UpdateReason.IntermediateState)
                                                           {
                                                               return;
                                                           }

                                                           if (currentUserStatus == UserStatus.InPostseason)
                                                           {
                                                               RefreshFeature();
                                                           }
                                                           else if (currentUserStatus == UserStatus.CalculatingUserTier)
                                                           {
                                                               UpdateData(UpdateReason.IntermediateState);
                                                           }
                                                       }
                            );
                    }
                    break;

                case UserStatus.PlacedInTier:
                    PeriodicUpdate();
                    break;
            }
        }

        /// <summary>
        /// Waits unifiedCheckTimeInSeconds before each attempt. The callback only acts while the
        /// status is PlacedInTier; for any other status it returns and nothing further is scheduled
        /// from here. If UpdateData refuses because it is too soon or busy, the check is
        /// rescheduled. If UpdateData accepts, the next check comes from CompleteEndpointUpdate.
        /// For example, a check time of 60 s with an update time of 300 s sends about one update
        /// every five minutes.
        /// </summary>
        private void PeriodicUpdate()
        {
            long checkTimeMilliseconds = rateLimits.unifiedCheckTimeInSeconds * 1000;

            CasinoUtility.InvokeAfterDelay(this, checkTimeMilliseconds,
                                           delegate
                                           {
                                               if (currentUserStatus != UserStatus.PlacedInTier)
                                               {
                                                   return;
                                               }

                                               bool updateCalled = UpdateData(UpdateReason.Periodic);
                                               if (!updateCalled)
                                               {
                                                   PeriodicUpdate();
                                               }
                                           }
                );
        }

        /// <summary>
        /// Returns false when an update is already running or a periodic update is too soon.
        /// Otherwise it marks an update in progress and schedules both requests after the reason's
        /// delay, and returns true. The status is read again when the timer fires, not when it is
        /// scheduled.
        /// </summary>
        private bool UpdateData(UpdateReason reason)
        {
            if (isUpdateInProgress)
            {
                Singleton<Log>.instance.Channel(Channel, "Ignoring update for reason={0} because an update is already in progress", reason);
                return false;
            }

            int updateDelay = 0;
            bool useBackOff = false;
            int backoffSeconds = 0;

            switch (reason)
            {
                case UpdateReason.Periodic:
                    {
                        if (!IsPastMainUpdateLimit())
                        {
                            Singleton<Log>.instance.Channel(Channel, "Not doing periodic update because it's too soon");
                            return false;
                        }

                        break;
                    }

                case UpdateReason.PlayAHand:
                    {
                        // For example, a play-a-hand delay of 20 s becomes a 20000 ms wait before
                        // the requests go out.
                        updateDelay = rateLimits.playAHandDelayInSeconds;
                        break;
                    }

                case UpdateReason.IntermediateState:
                    {
                        useBackOff = true;
                        backoffSeconds = rateLimits.backoffTimeInSeconds;
                        break;
                    }
            }

            // Set before the timer is scheduled, so calls that arrive during the delay are refused
            // as well.
            isUpdateInProgress = true;
            long updateDelayTimeMilliseconds = updateDelay * 1000;
            long backoffMilliseconds = backoffSeconds * 1000;

            Singleton<Log>.instance.Channel(Channel, "Scheduling data update for reason={0} and delayInMilliseconds={1}", reason, updateDelayTimeMilliseconds);
            CasinoUtility.InvokeAfterDelay(this, updateDelayTimeMilliseconds,
                                           delegate
                                           {
                                               Singleton<Log>.instance.Channel(Channel, "Firing update for reason={0} with backoffInMilliseconds={1}", reason, backoffMilliseconds);
                                               // In postseason only the friends request is sent.
                                               // currentGetBucketRequest then stays null, and
                                               // CompleteEndpointUpdate waits only for the friends
                                               // request.
                                               if (currentUserStatus != UserStatus.InPostseason)
                                               {
                                                   currentGetBucketRequest = new GetBucketRequest();
                                                   if (useBackOff)
                                                   {
                                                       currentGetBucketRequest.SetBackoff(backoffMilliseconds, 1, 3, true);
                                                   }
                                                   currentGetBucketRequest.Send(currentGetBucketRequest.DefaultResponseValidator, HandleSuccessfulGetBucketResponse, HandleFailedGetBucketResponse);
                                               }

                                               currentGetFriendsLbRequest = new LeaguesV2.GetFriendsLeaderboardRequest();
                                               if (useBackOff)
                                               {
                                                   currentGetFriendsLbRequest.SetBackoff(backoffMilliseconds, 1, 3, true);
                                               }
                                               currentGetFriendsLbRequest.Send(currentGetFriendsLbRequest.DefaultResponseValidator, HandleSuccessfulFriendsLeaderboardResponse, HandleFailedFriendsLeaderboardResponse);
                                           }
                );

            return true;
        }

        /// <summary>
        /// Compares the seconds since the last completed update with the unified update time. For
        /// example, 240 s elapsed against a limit of 300 s returns false, while 301 s returns true.
        /// </summary>
        private bool IsPastMainUpdateLimit()
        {
            System.TimeSpan timeSinceLastUpdate = System.DateTime.UtcNow.Subtract(lastDataUpdateTimeUtc);
            return timeSinceLastUpdate.TotalSeconds > rateLimits.unifiedUpdateTimeInSeconds;
        }

        /// <summary>
        /// Ignored unless the user is still level-too-low. It waits the play-a-hand delay, or 30 s
        /// without rate limits, and then, if the status has not changed, drops the listeners and
        /// refreshes the feature so the server can re-evaluate the level.
        /// </summary>
        void OnUserLevelledUp(int level)
        {
            if (currentUserStatus != UserStatus.UserLevelTooLow)
            {
                return;
            }

            long delayTimeSeconds = DefaultHandWonUpdateDelayInSeconds;
            if (rateLimits != null)
            {
                delayTimeSeconds = rateLimits.playAHandDelayInSeconds;
            }

            long nextCallInMilliseconds = delayTimeSeconds * 1000;

            //since the user level must be increased by the hand completion, just delay asking server if status changed.
            CasinoUtility.InvokeAfterDelay(this, nextCallInMilliseconds, delegate
            {
                if (currentUserStatus != UserStatus.UserLevelTooLow)
                {
                    return;
                }

                TurnOffUpdateListeners();
                RefreshFeature();
            });
        }

        /// <summary>
        /// Treats the user as the winner when the reported chips won is positive and passes that
        /// amount on.
        /// </summary>
        void OnTournamentOver(int playersLeftInRoom, long chipsWon, long experienceEarned)
        {
            Singleton<Log>.instance.Channel(Channel, "Tournament Over");
            UpdateAtEndOfHand(chipsWon > 0, chipsWon);
        }

        /// <summary>
        /// Finds the seat's player at the current table. When that player is the user, the win is
        /// the stack growth over the start of the hand, clamped at zero: a start of 1000 and new
        /// stack of 1500 gives 500, and a new stack of 900 gives 0. A default win by another seat
        /// is passed on as a hand the user did not win.
        /// </summary>
        void OnDefaultWin(int seatNumber, long newTableStack, HashSet<int> potIdsWon)
        {
            Singleton<Log>.instance.Channel(Channel, "Default Win");

            PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
            if (tableFeature == null || tableFeature.table == null)
            {
                return;
            }

            PlayerData player = tableFeature.table.GetPlayerBySeat(seatNumber);
            if (player == null)
            {
                return;
            }

            bool userWon = player.IsUser();

            long chipsWon = 0;
            if (userWon)
            {
                chipsWon = System.Math.Max(newTableStack - player.tableStackAtStartOfHand, 0);
                Singleton<Log>.instance.Channel(Channel, "User is Default Winner with chipsWon={0}", chipsWon);
            }
            else
            {
                Singleton<Log>.instance.Channel(Channel, "User is not Default Winner");
            }

            UpdateAtEndOfHand(userWon, chipsWon);
        }

        /// <summary>
        /// Scans the winners for the user's seat. The winnings are the new stack minus the stack at
        /// the start of the hand, for example 2000 - 1200 = 800, and are not clamped here. With no
        /// user player data, the hand is passed on as not won.
        /// </summary>
        void OnHandWon(List<PokerWinner> winners)
        {
            Singleton<Log>.instance.Channel(Channel, "Hand Won");

            PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
            if (tableFeature == null)
            {
                Singleton<Log>.instance.Error("Table Feature not found in LeaguesFeature.OnHandWon", ChannelName, "Leagues");
                return;
            }

            bool userWon = false;
            long userWinnings = 0;

            PlayerData userPlayer = tableFeature.GetUserPlayerData();
            if (userPlayer == null)
            {
                Singleton<Log>.instance.Warning("User Player Data not found in LeaguesFeature.OnHandWon. The user is probably not sitting.");
            }
            else
            {
                foreach (PokerWinner winner in winners)
                {
                    if (winner.seatNumber == userPlayer.seatNumber)
                    {
                        userWon = true;
                        userWinnings = winner.newTableStack - userPlayer.tableStackAtStartOfHand;
                        break;
                    }
                }
            }

            UpdateAtEndOfHand(userWon, userWinnings);
        }

        /// <summary>
        /// In NeedToPlayAHand it sends one PlayAHand update and stops; in PlacedInTier it changes
        /// local leaderboard values; any other status is ignored. The local changes keep the
        /// displayed standings moving between server updates.
        /// </summary>
        void UpdateAtEndOfHand(bool didUserWin, long userChipsWon)
        {
            if (currentUserStatus == UserStatus.NeedToPlayAHand)
            {
                if (!hasSentPlayAHandUpdate)
                {
                    Singleton<Log>.instance.Channel(Channel, "Updating Leagues Feature to get out of Play A Hand state");
                    hasSentPlayAHandUpdate = true;
                    UpdateData(UpdateReason.PlayAHand);
                }

                return;
            }

            if (currentUserStatus != UserStatus.PlacedInTier)
            {
                Singleton<Log>.instance.Channel(Channel, "Leagues can't update with status={0}", currentUserStatus);
                return;
            }

            // Both leaderboards must already hold the user's entry. A missing entry logs an error
            // and leaves both leaderboards unchanged.
            LeaguesPlayer userInBucket = bucketLeaderboard.user;
            LeaguesPlayer userInFriends = friendsLeaderboard.user;
            if (userInBucket == null || userInFriends == null)
            {
                Singleton<Log>.instance.Error("User is null in UpdateAtEndOfHand with status={0}", currentUserStatus, ChannelName, "Leagues", "UserStatus");
                return;
            }

            //Update hands player regardless of if user won
            userInBucket.handsPlayed++;
            userInFriends.handsPlayed++;

            if (!didUserWin)
            {
                Singleton<Log>.instance.Channel(Channel, "Leaving Leagues update because user didn't win");
                return;
            }

            Singleton<Log>.instance.Channel(Channel, "Updating user's chips won by amount={0}", userChipsWon);

            //If user won, update winnings/wins and update ranks as necessary
            userInBucket.handsWon++;
            userInFriends.handsWon++;
            // The same chip amount is added to the user's score on both leaderboards so they stay
            // consistent until the next server response replaces them.
            userInBucket.score += userChipsWon;
            userInFriends.score += userChipsWon;

            // UpdateUserRank returns the user's rank change. The change and the new rank are
            // stored before the event fires, so subscribers read the updated bucketRankDelta, and
            // SetBucketData later compares against this stored rank.
            int bucketRankChange = bucketLeaderboard.UpdateUserRank();
            if (bucketRankChange != 0 && BucketLeaderboardChanged != null)
            {
                Singleton<Log>.instance.Channel(Channel, "Firing Bucket Leaderboard change with rankDelta={0}", bucketRankChange);
                bucketRankDelta = bucketRankChange;
                if (bucketLeaderboard != null && bucketLeaderboard.user != null)
                {
                    LocalStorage.instance.SetUintForUser(LastDisplayedRankKey, bucketLeaderboard.user.ranking);
                }
                BucketLeaderboardChanged();
            }

            int friendRankChange = friendsLeaderboard.UpdateUserRank(); 
            if (friendRankChange != 0 && FriendLeaderboardChanged != null)
            {
                Singleton<Log>.instance.Channel(Channel, "Firing Friends Leaderboard change with rankDelta={0}", friendRankChange);
                FriendLeaderboardChanged();
            }

        }

        /// <summary>
        /// A cached rules text is returned synchronously. If a request for the season is already
        /// pending with a live callback, the new callback is chained onto it and no request is
        /// sent. Otherwise the callback is stored and one request is sent. For example, two screens
        /// asking for season 7 share one request and both receive the text.
        /// </summary>
        public void RequestSweepstakesRulesText(int seasonId, SweepstakesRulesCallback callback)
        {
            if (sweepstakesRulesBySeasonId == null)
            {
                sweepstakesRulesBySeasonId = new Dictionary<int, string>();
            }
            else if (sweepstakesRulesBySeasonId.ContainsKey(seasonId))
            {
                callback(sweepstakesRulesBySeasonId[seasonId]);
                return;
            }

            bool shouldSendRequest = false;
            if (inProgressSweepstakesRequests == null)
            {
                shouldSendRequest = true;
                inProgressSweepstakesRequests = new Dictionary<int, SweepstakesRulesCallback>();
                inProgressSweepstakesRequests[seasonId] = callback;
            }
            else if (inProgressSweepstakesRequests.ContainsKey(seasonId) && inProgressSweepstakesRequests[seasonId] != null)
            {
                inProgressSweepstakesRequests[seasonId] += callback;
            }
            else
            {
                shouldSendRequest = true;
                inProgressSweepstakesRequests[seasonId] = callback;
            }

            if (!shouldSendRequest)
            {
                return; //already starting a request
            }

            SweepstakesRulesRequest request = new SweepstakesRulesRequest();
            // A failed request removes that season's pending entry without invoking its callbacks,
            // so the next call for the season sends a new request.
            request.Send(request.DefaultResponseValidator, HandleSuccessfulSweepstakesRulesRequest, delegate(AjaxResponse response)
            {
                inProgressSweepstakesRequests.Remove(seasonId);
                HandleFailedSweepstakesRulesRequest(response);
            });
        }

        /// <summary>
        /// Unsubscribes one callback. If that leaves the season's delegate null, the entry stays
        /// but counts as not pending, so the next request for that season sends a new request.
        /// </summary>
        public void RemoveSweepstakesRulesRequest(int seasonId, SweepstakesRulesCallback callback)
        {
            if (inProgressSweepstakesRequests == null ||
                 !inProgressSweepstakesRequests.ContainsKey(seasonId))
            {
                return;
            }

            inProgressSweepstakesRequests[seasonId] -= callback;
        }

        void HandleFailedSweepstakesRulesRequest(AjaxResponse response)
        {
            Singleton<Log>.instance.Error("LeaguesFeature: SweepstakesRulesRequest failed. reason={0}", response.message);
        }

        /// <summary>
        /// The request carries no season id. The response holds rules keyed by season id strings,
        /// and every pending season found there gets its callbacks invoked. Seasons missing from
        /// the response, or whose callbacks were all removed, stay pending.
        /// </summary>
        void HandleSuccessfulSweepstakesRulesRequest(AjaxResponse response)
        {
            if (response == null || !response.success)
            {
                Singleton<Log>.instance.Error("LeaguesFeature: SweepstakesRulesRequest failed. reason={0}", response == null ? "response is null" : response.message, ChannelName, "Leagues", "AjaxResponse");
                return;
            }

            const string RulesKey = "r";
            CheckableDictionary rulesData = response.responseData.GetDictionaryCheckable<CheckableDictionary>(RulesKey);

            List<int> finishedSeasonIds = new List<int>();

            foreach (var kvp in inProgressSweepstakesRequests)
            {
                string seasonKey = kvp.Key.ToString();
                if (rulesData.Contains(seasonKey))
                {
                    if (kvp.Value != null)
                    {
                        finishedSeasonIds.Add(kvp.Key);
                        string sweepstakesRules = rulesData.GetString(seasonKey, string.Empty);
                        kvp.Value(sweepstakesRules);
                    }
                }
            }

            // Entries are removed after the loop because a Dictionary cannot be modified while it
            // is being enumerated.
            foreach (int seasonId in finishedSeasonIds)
            {
                inProgressSweepstakesRequests.Remove(seasonId);
            }
        }

        /// <summary>
        /// Applies one bucket response. It handles blocking errors first, then replaces progress,
        /// performance, rewards and the bucket leaderboard, computes the rank delta, maps error and
        /// flag to status, and schedules the calculating switch. It finishes by updating
        /// previous-season tiers and the FTUE reset.
        /// </summary>
        private void SetBucketData(CheckableDictionary bucketData)
        {
            if (bucketData == null)
            {
                Singleton<Log>.instance.Error("Passed null bucketData in SetBucketData in LeaguesFeature", ChannelName, "Leagues", "GetBucket");
                return;
            }

            latestError = bucketData.GetEnum<Error>(ResponseKeyError, Error.None);

            // Rate limiting is treated as the calculating flag, while opt-out and level-too-low
            // set their own status. In each case the method returns before any parsing, so the
            // previous leaderboard data stays.
            if (ShouldUpdateUserStatusForAjaxErrors(LeaguesEndpoint.GetBucket))
            {
                if (latestError == Error.RateLimiterTriggered)
                {
                    SetUserStatusFromFlag(Flag.CalculatingUserTier, LeaguesEndpoint.GetBucket);
                    return;
                }
                else if (latestError == Error.UserHasOptedOut || latestError == Error.UserLevelTooLow)
                {
                    SetUserStatusFromError(latestError, LeaguesEndpoint.GetBucket);
                    return;
                }
            }

            const string BucketSizeKey = "bs";
            maxBucketSize = bucketData.GetInt(BucketSizeKey, 0);

            const string IntervalProgressKey = "user_season_progress";
            // seasonPerformanceId must be set before ParseSweepstakesInformation, which looks up
            // the sweepstakes entry matching that id.
            seasonProgress = ParseIntervalStats(bucketData.GetDictionaryCheckable<CheckableDictionary>(IntervalProgressKey));

            seasonPerformance = ParseIntervalStats(bucketData.GetDictionaryCheckable<CheckableDictionary>(SeasonPerformanceKey));
            sweepstakesEosTexts = ParseSweepstakesEosTexts(bucketData);
            seasonPerformanceId = bucketData.GetInt(ShowEndOfSeasonKey, NoSeasonId);
            oldRank = bucketData.GetInt(OldRankKey, NoRank);
            targetTier = bucketData.GetInt(TargetTierKey, NoTier);
            sweepstakesInformation = ParseSweepstakesInformation(bucketData);

            const string SeasonRewardsKey = "season_end_rewards";
            var seasonRewardsData = bucketData.GetDictionaryCheckable<CheckableDictionary>(SeasonRewardsKey);
            seasonRewards = ParseRewards(seasonRewardsData);

            const string LeaguesPointsKey = "lp";
            seasonLeaguesPoints = bucketData.GetLong(LeaguesPointsKey, 0);
            intervalRewards = ParseIntervalRewards(bucketData);
            bucketLeaderboard = ParseBucketLeaderboard(bucketData);

            // to add at the end of season
            if (seasonPerformance != null)
            {
                // For example, performance entries of 120, 80 and 0 points give 200, and an empty
                // dictionary gives 0.
                previousSeasonLeaguePoints = 0;
                foreach (PlayerIntervalStats stat in seasonPerformance.Values)
                {
                    previousSeasonLeaguePoints += stat.leaguesPoints;
                }
            }

            if (bucketLeaderboard != null)
            {
                // The delta is the stored rank minus the current rank, so a positive number means
                // the user moved up. For example, stored rank 8 and current rank 5 give +3.
                // Without a stored rank, a user entry or a non-negative old rank, the delta is 0.
                if (LocalStorage.instance.HasKeyForUser(LastDisplayedRankKey) &&
                     bucketLeaderboard.user != null &&
                     this.oldRank >= 0)
                {
                    uint oldStoredRank = LocalStorage.instance.GetUintForUser(LastDisplayedRankKey);
                    this.bucketRankDelta = (int)oldStoredRank - (int)bucketLeaderboard.user.ranking;
                }
                else
                {
                    this.bucketRankDelta = 0;
                }
            }
            else
            {
                Singleton<Log>.instance.Error("No bucket leaderboard set after parsing in SetBucketData in LeaguesFeature", ChannelName, "Leagues", "GetBucket");
            }

            if (bucketLeaderboard != null && bucketLeaderboard.user != null)
            {
                // Stores the rank just received so the next response, or the next local rank
                // change, is measured against it.
                LocalStorage.instance.SetUintForUser(LastDisplayedRankKey, bucketLeaderboard.user.ranking);
            }

            // The error is applied first. The flag is only read, and the bucket event only raised,
            // when there is no error.
            SetUserStatusFromError(latestError, LeaguesEndpoint.GetBucket);
            if (latestError == Error.None)
            {
                Flag newFlag = bucketData.GetEnum(ResponseKeyFlag, Flag.NeedMoreInfo);
                SetUserStatusFromFlag(newFlag, LeaguesEndpoint.GetBucket);

                //Wrapping it in a none error block so that when the feature is on the table
                //the request to GetBucket, which always fails, will not cause N events to fire.
                //Event subscribers use properties of the feature in event handlers, which means
                //for every BucketLeaderboardUpdate the event code may run N times, if there is 
                //an un-processed error in GetBucket.
                if (BucketLeaderboardChanged != null)
                {
                    BucketLeaderboardChanged();
                }
            }

            // At most one switch timer exists at a time; it is only scheduled when the user is
            // placed and an interval is known.
            if (!hasScheduledCalculatingStateSwitchover && currentUserStatus == UserStatus.PlacedInTier && interval != null)
            {
                ScheduleSwitchToCalculatingState();
            }

            // Previous-season tiers are replaced only when this response carries them; otherwise
            // the earlier list stays.
            if (bucketData.Contains(PreviousSeasonTierConfig))
            {
                previousSeasonSubTiers = ParseTierDescriptions(bucketData, PreviousSeasonTierConfig);
            }

            const string ShowNewSeasonFtueKey = "mnsf";

            // This local hides the showFtue property within this method. The condition reads the
            // showEndOfSeasonFlow property, which already uses the performance data parsed above.
            bool showFtue = bucketData.GetBool(ShowNewSeasonFtueKey, false);
            if (showFtue && !showEndOfSeasonFlow)
            {
                //if we are getting the ftue and showEndOfSeasonFlow isn't true yet
                //then the user didn't finish the season and it's the beginning of the new one.
                //So in this case, we want to just reset the ftue for the user.
                LocalStorage.instance.SetBoolForUser(LeaguesIsDoneWithFtue, false);
                LocalStorage.instance.SetIntForUser(LeaguesFtueCurrentPhase, 0);
            }
        }

        /// <summary>
        /// Returns null when there is no bucket data or no end-of-season texts dictionary.
        /// </summary>
        SweepstakesEosTexts ParseSweepstakesEosTexts(CheckableDictionary bucketData)
        {
            if (bucketData == null)
            {
                return null;
            }

            var dictionary = bucketData.GetDictionaryCheckable<CheckableDictionary>(SweepstakesEosTextsKey);
            if (dictionary == null)
            {
                return null;
            }

            return new SweepstakesEosTexts(dictionary);
        }

        /// <summary>
        /// Accepts two shapes of sweepstakes data. A list of per-season entries is searched for the
        /// one matching seasonPerformanceId, and only when that id is set. A single dictionary is
        /// used as it is. Any other case yields an empty entry, which gives season NoSeasonId, 0
        /// entries and an end time built from 0.
        /// </summary>
        SweepstakesInformation ParseSweepstakesInformation(CheckableDictionary bucketData)
        {
            if (bucketData == null)
            {
                bucketData = new CheckableDictionary();
            }

            CheckableDictionary entriesData = new CheckableDictionary();
            if (bucketData.KeyIsType<List<System.Object>>(SweepstakesInfoKey) &&
                 seasonPerformanceId != NoSeasonId)
            {
                //we need to go find the particular info matching
                //the season id for the end of season.
                var sweepstakesRunningData = bucketData.GetArrayCheckable<CheckableList>(SweepstakesInfoKey);
                int arrayLength = sweepstakesRunningData.Count;
                for (int i = 0; i < arrayLength; i++)
                {
                    CheckableDictionary entryData = sweepstakesRunningData.GetDictionaryCheckable<CheckableDictionary>(i);
                    int seasonId = entryData.GetInt(SweepstakesInfoSeasonKey, NoSeasonId);
                    // For example, a list with entries for seasons 4 and 5 and seasonPerformanceId
                    // 5 selects the second entry; with no match, the empty default is kept.
                    if (seasonId == seasonPerformanceId)
                    {
                        entriesData = entryData;
                        break;
                    }
                }
            }
            else if (bucketData.KeyIsType<Dictionary<string, System.Object>>(SweepstakesInfoKey))
            {
                entriesData = bucketData.GetDictionaryCheckable<CheckableDictionary>(SweepstakesInfoKey);
            }

            int season = entriesData.GetInt(SweepstakesInfoSeasonKey, NoSeasonId);
            ulong entries = (ulong)entriesData.GetLong(SweepstakesInfoEntriesKey, 0L);

            long endTimeUnix = entriesData.GetLong(SweepstakesInfoEndTimeKey, 0);
            System.DateTime endTime = ExtensionMethods.FromUnixTimeInSeconds((double) (ulong) endTimeUnix);

            return new SweepstakesInformation(season, entries, endTime);
        }

        /// <summary>
        /// Builds the bucket leaderboard in response order, with players that carry no social ids.
        /// Required fields use strict getters, and the profile picture is set only when non-empty.
        /// </summary>
        LeaguesLeaderboard ParseBucketLeaderboard(CheckableDictionary bucketData)
        {
            if (bucketData == null)
            {
                Singleton<Log>.instance.Error("Passed null bucketData in ParseBucketLeaderboard in LeaguesFeature", ChannelName, "Leagues", "GetBucket");
                bucketData = new CheckableDictionary();
            }

            LeaguesLeaderboard leaderboard = new LeaguesLeaderboard();
            CheckableList bucketLeaderboardData = bucketData.GetArrayCheckable<CheckableList>(BucketKey);
            for (int i = 0, maxBucketData = bucketLeaderboardData.Count; i < maxBucketData; i++)
            {
                CheckableDictionary playerData = bucketLeaderboardData.GetDictionaryCheckable<CheckableDictionary>(i);
                bool isUser = playerData.GetBool(IsUserKey);
                LeaguesPlayer player = new LeaguesPlayer(isUser, (Snid) null, (Uid) null);
                player.ranking = playerData.GetUnsignedIntStrict(RankKey);
                player.score = playerData.GetLongStrict(ScoreKey);
                player.handsPlayed = playerData.GetUnsignedIntStrict(HandsPlayedKey);
                player.handsWon = playerData.GetUnsignedIntStrict(HandsWonKey);
                player.seasonLeaguesPoints = playerData.GetUnsignedIntStrict(LeaguesPointsKey);
                player.firstName = playerData.GetStringStrict(NameKey);

                string profilePictureUrl = playerData.GetString(ProfilePictureKey, string.Empty);
                if (!string.IsNullOrEmpty(profilePictureUrl))
                {
                    player.profilePictureUrl = profilePictureUrl;
                }

                leaderboard.AddPlayer(player);
            }

            return leaderboard;
        }

        /// <summary>
        /// Maps each interval key, kept as a string, to its parsed rewards. A duplicate key is
        /// logged and the first entry is kept.
        /// </summary>
        Dictionary<string, Rewards> ParseIntervalRewards(CheckableDictionary bucketData)
        {
            if(bucketData == null)
            {
                Singleton<Log>.instance.Error("Passed null bucketData in ParseIntervalRewards in LeaguesFeature", ChannelName, "Leagues", "GetBucket");
                bucketData = new CheckableDictionary();
            }

            const string RewardsKey = "season_interval_rewards";

            Dictionary<string, Rewards> rewardsByInterval = new Dictionary<string, Rewards>();
            CheckableDictionary intervalRewardsData = bucketData.GetDictionaryCheckable<CheckableDictionary>(RewardsKey);
            foreach (string intervalKey in intervalRewardsData.keys)
            {
                CheckableDictionary intervalRewardData = intervalRewardsData.GetDictionaryCheckable<CheckableDictionary>(intervalKey);
                Rewards intervalReward = ParseRewards(intervalRewardData);

                if (rewardsByInterval.ContainsKey(intervalKey))
                {
                    Singleton<Log>.instance.Error("Multiple interval rewards data entries found for intervalId={0}", intervalKey, ChannelName, "Leagues", "GetBucket");
                }
                else
                {
                    rewardsByInterval.Add(intervalKey, intervalReward);
                }
            }

            return rewardsByInterval;
        }

        /// <summary>
        /// Builds stats keyed by interval id parsed from each string key; a key that is not a
        /// non-negative integer makes uint.Parse throw. An entry whose new-user value is non-zero
        /// is stored with statsExist false and no tier, score, points or rank. For example, key "3"
        /// with new-user 0 and tier 2 becomes entry 3 with tier 2.
        /// </summary>
        Dictionary<int, PlayerIntervalStats> ParseIntervalStats(CheckableDictionary intervalStatData)
        {
            if (intervalStatData == null)
            {
                Singleton<Log>.instance.Error("Passed null intervalStatData in ParseIntervalStats in LeaguesFeature", ChannelName, "Leagues", "GetBucket");
                intervalStatData = new CheckableDictionary();
            }

            Dictionary<int, PlayerIntervalStats> progressByInterval = new Dictionary<int, PlayerIntervalStats>();
            foreach (string key in intervalStatData.keys)
            {
                CheckableDictionary intervalData = intervalStatData.GetDictionaryCheckable<CheckableDictionary>(key);
                PlayerIntervalStats statsForInterval = new PlayerIntervalStats();
                statsForInterval.intervalId = uint.Parse(key);
                statsForInterval.statsExist = intervalData.GetInt(NewUserKey) == 0;

                if (statsForInterval.statsExist)
                {
                    statsForInterval.tier = intervalData.GetInt("t", NoTier);
                    statsForInterval.score = (ulong)intervalData.GetLong(ScoreKey);
                    statsForInterval.leaguesPoints = (ulong)intervalData.GetLong(LeaguesPointsKey);
                    statsForInterval.rank = intervalData.GetInt(RankKey);
                }

                progressByInterval[(int)statsForInterval.intervalId] = statsForInterval;
            }
            return progressByInterval;
        }

        /// <summary>
        /// Each reward type holds its values in a dictionary under the count key, which is
        /// converted to a list. Chips, sweepstakes entries, league points and XP are summed, while
        /// gift and discount ids are deduplicated. For example, chip values 1000 and 500 give 1500,
        /// and gift ids 12, 12 and 7 give {12, 7}.
        /// </summary>
        Rewards ParseRewards(CheckableDictionary rewardsData)
        {
            if (rewardsData == null)
            {
                Singleton<Log>.instance.Error("Passed null rewardsData in ParseRewards in LeaguesFeature", ChannelName, "Leagues", "GetBucket");
                rewardsData = new CheckableDictionary();
            }

            const string ChipsKey = "Chips";
            const string CountKey = "v";
            CheckableDictionary chipsData = rewardsData.GetDictionaryCheckable<CheckableDictionary>(ChipsKey);
            CheckableDictionary chipsCountData = chipsData.GetDictionaryCheckable<CheckableDictionary>(CountKey);
            CheckableList chipCountArray = chipsCountData.ToArrayCheckable<CheckableList>();
            uint totalChipRewards = 0;
            for (int i = 0, maxChipCountArray = chipCountArray.Count; i < maxChipCountArray; i++)
            {
                totalChipRewards += chipCountArray.GetUnsignedIntStrict(i);
            }

            CheckableDictionary tableGiftRewardsData = rewardsData.GetDictionaryCheckable<CheckableDictionary>(SeasonRewardsTableGiftsKey);
            // The gift list is read from the count key inside the item entry, like the other
            // reward types.
            CheckableDictionary tableGiftsData = tableGiftRewardsData.GetDictionaryCheckable<CheckableDictionary>(CountKey);
            CheckableList tableGiftsArray = tableGiftsData.ToArrayCheckable<CheckableList>();
            HashSet<int> uniqueTableGifts = new HashSet<int>();
            for (int i = 0, maxTableGiftsArray = tableGiftsArray.Count; i < maxTableGiftsArray; ++i)
            {
                int giftId = tableGiftsArray.GetIntStrict(i);
                if (!uniqueTableGifts.Contains(giftId))
                {
                    uniqueTableGifts.Add(giftId);
                }
            }


            CheckableDictionary sweepstakesEntriesData = rewardsData.GetDictionaryCheckable<CheckableDictionary>(SeasonRewardsSweepstakesEntriesKey);
            CheckableDictionary sweepstakesArray = sweepstakesEntriesData.GetDictionaryCheckable<CheckableDictionary>("v");
            CheckableList sweepstakesEntriesList = sweepstakesArray.ToArrayCheckable<CheckableList>();
            long totalSweepstakesRewards = 0;
            for (int index = 0, maxSweepstakesEntriesList = sweepstakesEntriesList.Count; index < maxSweepstakesEntriesList; index++)
            {
                totalSweepstakesRewards += sweepstakesEntriesList.GetLongStrict(index);
            }

            CheckableDictionary chipDiscountRewardData = rewardsData.GetDictionaryCheckable<CheckableDictionary>(SeasonRewardsDiscountKey);
            CheckableDictionary chipDiscountData = chipDiscountRewardData.GetDictionaryCheckable<CheckableDictionary>(CountKey);
            CheckableList discountArray = chipDiscountData.ToArrayCheckable<CheckableList>();
            HashSet<int> uniqueDiscountStep = new HashSet<int>();
            for (int i = 0, maxDiscountArray = discountArray.Count; i < maxDiscountArray; ++i)
            {
                int discountStepId = discountArray.GetIntStrict(i);
                if (!uniqueDiscountStep.Contains(discountStepId))
                {
                    uniqueDiscountStep.Add(discountStepId);
                }
            }

            CheckableDictionary leaguePointRewardData = rewardsData.GetDictionaryCheckable<CheckableDictionary>(IntervalRewardLeaguePoints);
            CheckableDictionary leaguePointRewardCountData = leaguePointRewardData.GetDictionaryCheckable<CheckableDictionary>(CountKey);
            CheckableList leaguePointRewardList = leaguePointRewardCountData.ToArrayCheckable<CheckableList>();
            long totalLPRewards = 0;
            for (int index = 0, maxLeaguePointRewardList = leaguePointRewardList.Count; index < maxLeaguePointRewardList; ++index)
            {
                totalLPRewards += leaguePointRewardList.GetLongStrict(index);
            }

            CheckableDictionary xpRewardData = rewardsData.GetDictionaryCheckable<CheckableDictionary>(IntervalRewardXp);
            CheckableDictionary xpRewardCountData = xpRewardData.GetDictionaryCheckable<CheckableDictionary>(CountKey);
            CheckableList xpRewardList = xpRewardCountData.ToArrayCheckable<CheckableList>();
            uint totalXpRewards = 0;
            for (int index = 0, maxXpRewardList = xpRewardList.Count; index < maxXpRewardList; ++index)
            {
                totalXpRewards += xpRewardList.GetUnsignedIntStrict(index);
            }

            return new Rewards(totalChipRewards, uniqueTableGifts, totalSweepstakesRewards, uniqueDiscountStep, totalLPRewards, totalXpRewards);
        }

        /// <summary>
        /// Reads each tier description array by the index constants. The backward pass numbers
        /// consecutive runs of the same tier name with Roman numerals. Because the entries are
        /// added from the last element and the list is then reversed, the returned list has the
        /// same order as the response array.
        /// </summary>
        List<LeaguesSubTierData> ParseTierDescriptions(CheckableDictionary data, string dataKey)
        {
            CheckableList tierDescriptions = data.GetArrayCheckable<CheckableList>(dataKey);

            int numTierDescriptions = tierDescriptions.Count;
            List<LeaguesSubTierData> subTiers = new List<LeaguesSubTierData>();

            int subTierCount = 1;
            string lastTierName = null;

            //parse in reverse order because the API returns tiers in descending order, but we want ascending to match the array used in Unity.

            for (int i = numTierDescriptions - 1; i >= 0; i--)
            {
                var subTier = new LeaguesSubTierData();
                subTiers.Add(subTier);

                var tierDescription = tierDescriptions.GetArrayCheckable<CheckableList>(i);

                subTier.tierName = tierDescription.GetStringStrict(TierNameIndex);
                subTier.promotionCutoff = tierDescription.GetIntStrict(PromotionCutoffIndex);
                subTier.demotionCutoff = tierDescription.GetIntStrict(DemotionCutoffIndex);
                subTier.localizedName = tierDescription.GetStringStrict(LocalizedNameIndex);
                subTier.localizedSuffix = tierDescription.GetStringStrict(LocalizedSuffixIndex);
                subTier.tierColor = tierDescription.GetStringStrict(TierColorIndex);

                if (lastTierName != subTier.tierName)
                {
                    subTierCount = 1;
                    lastTierName = subTier.tierName;
                }
                subTier.tierSuffix = RomanNumeralExtensionMethods.ConvertToRomanNumeral(subTierCount);
                subTierCount++;
            }

            //now reverse the ordering to match the Unity data structure.
            subTiers.Reverse();
            // Reversing the backward-built list restores the index order of the response, so the
            // index positions line up with the interval reward arrays parsed by
            // ParseTierIntervalRewards.
            return subTiers;
        }

        /// <summary>
        /// The chip, XP and league point arrays must each have exactly one entry per tier, matched
        /// by index. For example, 6 tiers and 5 chip entries log an error and return false, which
        /// fails initialization.
        /// </summary>
        bool ParseTierIntervalRewards(CheckableDictionary data)
        {
            CheckableDictionary intervalRewardsData = data.GetDictionaryCheckable<CheckableDictionary>(ResponseKeyIntervalRewards);
            CheckableList intervalChipRewards = intervalRewardsData.GetArrayCheckable<CheckableList>(IntervalRewardChips);
            CheckableList intervalXpRewards = intervalRewardsData.GetArrayCheckable<CheckableList>(IntervalRewardXp);
            CheckableList intervalLeaguePointsRewards = intervalRewardsData.GetArrayCheckable<CheckableList>(IntervalRewardLeaguePoints);

            int numTiers = subTiers.Count;
            if (intervalChipRewards.Count != numTiers)
            {
                Singleton<Log>.instance.Error("Interval Chip Rewards Size={0} does not match Tier Data Size={1}", intervalChipRewards.Count, numTiers, ChannelName, "Leagues", "GetConfig");
                return false;
            }
            if(intervalXpRewards.Count != numTiers)
            {
                Singleton<Log>.instance.Error("Interval XP Rewards Size={0} does not match Tier Data Size={1}", intervalXpRewards.Count, numTiers, ChannelName, "Leagues", "GetConfig");
                return false;
            }
            if(intervalLeaguePointsRewards.Count != numTiers)
            {
                Singleton<Log>.instance.Error("Interval League Points Rewards Size={0} does not match Tier Data Size={1}", intervalLeaguePointsRewards.Count, numTiers, ChannelName, "Leagues", "GetConfig");
                return false;
            }

            for (int i = 0; i < numTiers; i++)
            {
                LeaguesSubTierData tierData = subTiers[i];
                tierData.chipReward = intervalChipRewards.GetLongStrict(i);
                tierData.xpReward = intervalXpRewards.GetLongStrict(i);
                tierData.ParseLeaguePoints(intervalLeaguePointsRewards.GetDictionaryCheckable<CheckableDictionary>(i));
            }

            return true;
        }

        /// <summary>
        /// Creates the season only when the season dictionary is non-empty; otherwise the season
        /// keeps its previous value. The season-end rewards are read from separate top-level keys
        /// of the same response.
        /// </summary>
        void ParseSeasonDetails(CheckableDictionary data)
        {
            CheckableDictionary seasonDetails = data.GetDictionaryCheckable<CheckableDictionary>(ResponseKeySeasonData);
            if (seasonDetails.Count > 0)
            {
                season = new LeaguesSeasonData();

                season.seasonNumber = seasonDetails.GetIntStrict(SeasonKeyId);
                season.currentInterval = seasonDetails.GetIntStrict(SeasonKeyCurrentInterval);
                season.totalIntervals = seasonDetails.GetIntStrict(SeasonKeyIntervalCount);
                season.startTimeInSeconds = seasonDetails.GetLongStrict(SeasonKeySeasonStart);
                season.endTimeInSeconds = seasonDetails.GetLongStrict(SeasonKeySeasonEnd);

                season.ParseSeasonEndChipRewards(data.GetDictionaryCheckable<CheckableDictionary>(ResponseKeyChipRewards));
                season.ParseSeasonEndChipDiscountRewards(data.GetDictionaryCheckable<CheckableDictionary>(ResponseKeyDiscountRewards));
                season.ParseSeasonEndTableGiftRewards(data.GetDictionaryCheckable<CheckableDictionary>(ResponseKeyTableGiftRewards),
                                                      data.GetDictionaryCheckable<CheckableDictionary>(ResponseKeyTableGiftRewardsMetaData));
                season.ParseSeasonSweepstakesRewards(data.GetDictionaryCheckable<CheckableDictionary>(ResponseKeySweepstakesRewards));
            }
        }

        /// <summary>
        /// Replaces the rate limits only when the dictionary is non-empty; otherwise they keep
        /// their previous value, which is null before the first parse. OnUserLevelledUp is the one
        /// reader here that falls back when they are null.
        /// </summary>
        void ParseRateLimitData(CheckableDictionary data)
        {
            CheckableDictionary rateLimitData = data.GetDictionaryCheckable<CheckableDictionary>(ResponseKeyAjaxRateLimiter);
            if (rateLimitData.Count > 0)
            {
                rateLimits = new LeaguesRateLimitData();
                rateLimits.minimumWaitTimeInSeconds = rateLimitData.GetIntStrict(RateLimitKeyMinimumWaitTime);
                rateLimits.maximumWaitTimeInSeconds = rateLimitData.GetIntStrict(RateLimitKeyMaximumWaitTime);
                rateLimits.backoffTimeInSeconds = rateLimitData.GetIntStrict(RateLimitKeyBackoffTime);
                rateLimits.hardCapTimeInSeconds = rateLimitData.GetIntStrict(RateLimitKeyHardCapTime);
                rateLimits.playAHandDelayInSeconds = rateLimitData.GetIntStrict(RateLimitKeyMustPlayHandDelay);
                rateLimits.handWonDelayInSeconds = rateLimitData.GetIntStrict(RateLimitKeyHandWonDelay);
                rateLimits.unifiedUpdateTimeInSeconds = rateLimitData.GetIntStrict(RateLimitKeyUnifiedUpdateTime);
                rateLimits.unifiedCheckTimeInSeconds = rateLimitData.GetIntStrict(RateLimitKeyUnifiedCheckTime);
            }
        }

        /// <summary>
        /// Applies one friends leaderboard response with the same early error handling as the
        /// bucket path, and then rebuilds the leaderboard. Each entry is parsed inside a try, so an
        /// entry that fails to parse is logged and skipped without losing the rest. Unlike the
        /// bucket path, the flag is applied and the event raised even when an error was read.
        /// </summary>
        private void SetFriendsLeaderboardData(CheckableDictionary leaderboardData)
        {
            if (leaderboardData == null)
            {
                Singleton<Log>.instance.Error("LeaderboardData not set in LeaguesFeature.cs");
                return;
            }

            latestError = leaderboardData.GetEnum<Error>(ResponseKeyError, Error.None);

            if (ShouldUpdateUserStatusForAjaxErrors(LeaguesEndpoint.GetFriendsLB))
            {
                if (latestError == Error.RateLimiterTriggered)
                {
                    SetUserStatusFromFlag(Flag.CalculatingUserTier, LeaguesEndpoint.GetFriendsLB);
                    return;
                }
                else if (latestError == Error.UserHasOptedOut || latestError == Error.UserLevelTooLow)
                {
                    SetUserStatusFromError(latestError, LeaguesEndpoint.GetFriendsLB);
                    return;
                }
            }

            friendsLeaderboard = new LeaguesLeaderboard();
            CheckableList friendsLeaderboardData = leaderboardData.GetArrayCheckable<CheckableList>("friends");
            for (int i = 0; i < friendsLeaderboardData.Count; i++)
            {
                try
                {
                    CheckableDictionary playerData = friendsLeaderboardData.GetDictionaryCheckable<CheckableDictionary>(i);

                    string zidString = playerData.GetStringStrict(ZidKey);
                    Uid uid;
                    Snid snid;

                    // The zid string must split into social network id and user id; an entry that
                    // fails is logged and skipped.
                    if (!SnidUid.SnidUidFromZid(zidString, out snid, out uid))
                    {
                        Singleton<Log>.instance.Error("Failed to parse SnidUid from zidString={0}", zidString, ChannelName, "Leagues", "FriendsLeaderboard");
                        continue;
                    }

                    bool isUser = playerData.GetBool(IsUserKey);
                    LeaguesPlayer player = new LeaguesPlayer(isUser, snid, uid);
                    player.ranking = playerData.GetUnsignedIntStrict(RankingKey);
                    player.score = playerData.GetLongStrict(ScoreKey);
                    player.handsPlayed = playerData.GetUnsignedIntStrict(HandsPlayedKey);
                    player.handsWon = playerData.GetUnsignedIntStrict(HandsWonKey);
                    player.seasonLeaguesPoints = playerData.GetUnsignedIntStrict(LeaguesPointsKey);
                    player.firstName = playerData.GetStringStrict(NameKey);
                    friendsLeaderboard.AddPlayer(player);
                }
                catch (System.Exception e)
                {
                    Singleton<Log>.instance.LogException(e, "Failed to create LeaguesPlayer.", ChannelName, "Leagues", "FriendsLeaderboard");
                }
            }

            SetUserStatusFromError(latestError, LeaguesEndpoint.GetFriendsLB);

            Flag newFlag = (Flag)leaderboardData.GetInt(ResponseKeyFlag);
            // With the friends endpoint, a NeedMoreInfo flag leaves the status unchanged.
            SetUserStatusFromFlag(newFlag, LeaguesEndpoint.GetFriendsLB);

            // In postseason with the buffer friends leaderboard on, this path also schedules the
            // automatic switch to calculating.
            if(currentUserStatus == UserStatus.InPostseason && showFriendLeaderboardDuringBufferInterval)
            {
                ScheduleSwitchToCalculatingState();
            }

            if (FriendLeaderboardChanged != null)
            {
                FriendLeaderboardChanged();
            }
        }

        /// <summary>
        /// Each of the four notification groups is parsed only when its sub-dictionary is
        /// non-empty, so a missing group keeps its defaults.
        /// </summary>
        public void ParseLocalNotificationConfigData(CheckableDictionary configDictionary) {
            CheckableDictionary endOfIntervalConfigDictionary = configDictionary.GetDictionaryCheckable<CheckableDictionary>(EndOfIntervalLocalNotifConfigKey);
            if (endOfIntervalConfigDictionary.Count > 0) {
                ParseEndOfIntervalConfigData(endOfIntervalConfigDictionary);
            }

            CheckableDictionary endOfSeasonConfigDictionary = configDictionary.GetDictionaryCheckable<CheckableDictionary>(EndOfSeasonLocalNotifConfigKey);
            if (endOfSeasonConfigDictionary.Count > 0) {
                ParseEndOfSeasonConfigData(endOfSeasonConfigDictionary);
            }

            CheckableDictionary midWeekConfigDictionary = configDictionary.GetDictionaryCheckable<CheckableDictionary>(MidWeekLocalNotifConfigKey);
            if (midWeekConfigDictionary.Count > 0) {
                ParseMidWeekConfigData(midWeekConfigDictionary);
            }

            CheckableDictionary comeBackConfigDictionary = configDictionary.GetDictionaryCheckable<CheckableDictionary>(ComeBackLocalNotifConfigKey);
            if (comeBackConfigDictionary.Count > 0) {
                ParseComeBackConfigData(comeBackConfigDictionary);
            }
        }

        /// <summary>
        /// The threshold is kept in seconds as a long, and the integer hours are stored as a
        /// double.
        /// </summary>
        void ParseEndOfIntervalConfigData(CheckableDictionary endOfIntervalConfigDictionary) {
            this.isEndOfIntervalNotificationEnabled = endOfIntervalConfigDictionary.GetBoolStrict(LocalNotifEnabledConfigKey);
            this.endOfIntervalNotifThresholdInSeconds = endOfIntervalConfigDictionary.GetLongStrict(EndOfIntervalLocalNotifThresholdConfigKey);
            int endOfIntervalNotifHoursBeforeInt = endOfIntervalConfigDictionary.GetIntStrict(EndOfIntervalLocalNotifHoursBeforeConfigKey);
            this.endOfIntervalNotifHoursBefore = endOfIntervalNotifHoursBeforeInt;
        }

        void ParseEndOfSeasonConfigData(CheckableDictionary endOfSeasonConfigDictionary) {
            this.isEndOfSeasonNotificationEnabled = endOfSeasonConfigDictionary.GetBoolStrict(LocalNotifEnabledConfigKey);
            int endOfSeasonNotifDaysAfterInt = endOfSeasonConfigDictionary.GetIntStrict(EndOfSeasonLocalNotifDaysAfterConfigKey);
            this.endOfSeasonNotifDaysAfter = endOfSeasonNotifDaysAfterInt;
        }

        void ParseMidWeekConfigData(CheckableDictionary midWeekConfigDictionary) {
            this.isMidWeekNotificationEnabled = midWeekConfigDictionary.GetBoolStrict(LocalNotifEnabledConfigKey);
            // The day of week falls back to Wednesday when the key cannot be read as a DayOfWeek.
            this.midWeekNotifDayOfWeek = midWeekConfigDictionary.GetEnum<System.DayOfWeek>(MidWeekLocalNotifDayOfWeekConfigKey, System.DayOfWeek.Wednesday);
            this.midWeekNotifHourOfDay = midWeekConfigDictionary.GetIntStrict(MidWeekLocalNotifHourOfDayConfigKey);
        }

        void ParseComeBackConfigData(CheckableDictionary comeBackConfigDictionary) {
            this.isComeBackNotificationEnabled = comeBackConfigDictionary.GetBoolStrict(LocalNotifEnabledConfigKey);
            int comeBackNotifDaysFromNowInt = comeBackConfigDictionary.GetIntStrict(ComeBackLocalNotifDaysFromNowConfigKey);
            this.comeBackNotifDaysFromNow = comeBackNotifDaysFromNowInt; 
        }

        #endregion

        #region SweepstakesAndLeaguesFtueStuff

        /// <summary>
        /// Sends the FTUE-seen request with no callbacks, so its outcome is not observed here.
        /// </summary>
        public void NotifyLeaguesSeasonFtueSeen()
        {
            NotifyLeaguesFtueSeenRequest request = new NotifyLeaguesFtueSeenRequest();
            request.Send();
        }

        #endregion

        #region LeaguesTablePlayerInfo

        /// <summary>
        /// Returns whether a session was available; Init uses the result to decide whether
        /// initialization continues.
        /// </summary>
        private bool RegisterForLeaguesUserInfo(PokerSession session)
        {
            if (session != null)
            {
                session.AddResponseHandler("leaguesUserInfo", OnLeaguesUserInfoResponse);
                return true;
            }
            else
            {
                Singleton<Log>.instance.Error("LeaguesFeature, RegisterForLeaguesUserInfo, PokerSession was null");
                return false;
            }
        }

        private void UnregisterForLeaguesUserInfo(PokerSession session)
        {
            if (session != null)
            {
                session.RemoveResponseHandler("leaguesUserInfo", OnLeaguesUserInfoResponse);
            }
        }                

        /// <summary>
        /// The players leagues values
        /// </summary>
        public Dictionary<int, LeaguesPlayerTableInfo> tablePlayerInformation { get; private set; }

        /// <summary>
        /// Handles only the leaguesUserInfo command carrying a LeaguesUserInfo packet. It clears
        /// the table info and rebuilds it keyed by seat number, so players who left disappear. If
        /// two entries share a seat, the later one wins.
        /// </summary>
        public void OnLeaguesUserInfoResponse(string commandName, ISmartFoxPacket packet)
        {              
            if (commandName != "leaguesUserInfo")
            {
                return;
            }
            
            if (!(packet is LeaguesUserInfo))
            {
                Singleton<Log>.instance.Error("Received null packet in OnLeaguesUserInfoResponse in LeaguesFeature", ChannelName, "Leagues", "LeaguesUserInfo");
                return;
            }

            LeaguesUserInfo info = packet as LeaguesUserInfo;

            if (info.playerData == null)
            {
                Singleton<Log>.instance.Error("PlayerData not set in userInfo in LeaguesFeature", ChannelName, "Leagues", "LeaguesUserInfo");
                return;
            }

            tablePlayerInformation.Clear();
            foreach(LeaguesUserInfo.PlayerData playerData in info.playerData)
            {                
                int tier = playerData.leaguesTier;
                int seatNumber = playerData.seatNumber;
                bool isElite = playerData.isElite;

                tablePlayerInformation[seatNumber] = new LeaguesPlayerTableInfo(seatNumber, tier, isElite);
            }
        }

        #endregion
    }
}
