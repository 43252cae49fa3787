/*
 * Parses one challenge from a server dictionary into fields. It turns the relative expiry into an
 * absolute epoch time and keeps a rounded-up progress percentage in step through the progress
 * setter. Requirements are parsed into a nested object, and whether its minimums are zero decides
 * which table kind the challenge counts as. The constructor sets goal before currentProgress so
 * the percentage is computed against the real goal.
 */
using System;
using Wellezo.Casino;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Challenges.DataModels
{
    public class ChallengeModel
    {
        public const string IdKey = "id";
        public const string BucketIdKey = "bucketId";
        public const string ChallengeTypeKey = "challengeType";
        public const string IsDailyKey = "isDaily";
        public const string StatusKey = "status";
        public const string DeltaExpirationTimeInSecondsKey = "deltaExpirationTime";
        public const string RewardAmountKey = "rewardAmount";
        public const string GoalKey = "goal";
        public const string CurrentProgressKey = "currentProgress";
        public const string RequirementsKey = "requirements";
        public const string LocalizedTunedDescriptionKey = "localizedTunedDescription";
        public const string ChallenegIconName = "challengeIconName";

        // Defaults
        public const int DefaultBucketId = -1;
        public const bool DefaultIsDaily = true;
        /// <summary>
        /// -1 marks a challenge with no expiry; both the stored timestamp and deltaExpirationTime
        /// use it as a sentinel.
        /// </summary>
        public const long DefaultExpiration = -1;
        public const long DefaultRewardAndProgress = 0;

        // challenge id 
        public string id = string.Empty;
        // bucketId
        public int bucketId = DefaultBucketId;
        // challenge type
        public string challengeType = string.Empty;
        // true or false (daily or not)
        public bool isDaily = DefaultIsDaily;
        // status in an enum (invalid, in progress, completed, claimed, expired, pending, claim error, claiming animation)
        public SupportedChallengeStates.SupportedStatus status;
        // client tracks to see if the challenge has expired or not using the deltaExpirationTime from server data. This time starts from when the data is read from the server.
        public long expirationTimestamp = DefaultExpiration;
        // Total amount of chips to be awarded for completing the challenge
        public long rewardAmount;
        // Goal to reach in the challenge
        public long goal;
        // Progress to date
        public long currentProgress
        {
            get
            {
                return currentProgressField;
            }
            set
            {
                // Negative values are dropped without a log, and the previous progress and
                // percentage stay as they were.
                if (value < 0)
                {
                    return;
                }

                currentProgressField = value;

                if (goal == 0)
                {
                    progressPercent = 0;
                }
                else
                {
                    // Rounded up and capped at 100: progress 1 of goal 3 gives 33.3, stored as 34,
                    // and progress 5 of goal 4 gives 125, clamped to 100. The percentage is only
                    // recomputed here, so changing goal later has no effect on it until progress
                    // is set again.
                    progressPercent = Math.Min((int)Math.Ceiling(((double)currentProgressField / goal) * 100), 100);
                }
            }
        }
        // Requirements
        public Requirements requirements;
        // Challenge Localized Tuned Description
        public string localizedTunedDescription = string.Empty;       //Localized Description tuned for this group.
        // Challenge Icon name
        public string challengeIconName = string.Empty;               //String used to search in the dictionary of the possible choices.

        // Progress Percentage
        private long currentProgressField;
        /// <summary>
        /// Derived from currentProgress and goal in the setter, so a value written here directly is
        /// replaced on the next progress update.
        /// </summary>
        public int progressPercent;

        public long deltaExpirationTime
        {
            get
            {
                if (expirationTimestamp == -1) { return -1; }

                double currentUnixTime = CasinoUtility.CurrentEpochTimeSeconds();
                // Remaining seconds from now, truncated toward zero; it becomes negative once the
                // expiry time has passed.
                return (long)(expirationTimestamp - currentUnixTime);
            }
        }

        public void SetStatusToClaimed()
        {
            status = SupportedChallengeStates.SupportedStatus.Claimed;
        }

        public ChallengeModel(CheckableDictionary challengeData)
        {
            if (challengeData == null)
            {
                Log.instance.Error("ChallengesError: Null challengeData while trying to initialize a new instance of ChallengeModel in challenges.");
                // Goes through the setter, so progressPercent is set to 0 as well; every other
                // field keeps its default, and requirements stays null.
                currentProgress = DefaultRewardAndProgress;
                return;
            }

            id = challengeData.GetString(IdKey, string.Empty);
            bucketId = challengeData.GetInt(BucketIdKey, DefaultBucketId);
            challengeType = challengeData.GetString(ChallengeTypeKey, string.Empty);
            isDaily = challengeData.GetBool(IsDailyKey, DefaultIsDaily);
            status = challengeData.GetEnum(StatusKey, SupportedChallengeStates.SupportedStatus.Invalid);

            long delataExpiration = challengeData.GetLong(DeltaExpirationTimeInSecondsKey, DefaultExpiration);
            // Stored as an absolute time so the remaining time can be recomputed later: a delta of
            // 3600 read at epoch 1,000,000 gives an expirationTimestamp of 1,003,600.
            if (delataExpiration != (-1))
            {
                double currentUnixTime = CasinoUtility.CurrentEpochTimeSeconds();
                expirationTimestamp = (long)(delataExpiration + currentUnixTime);
            }

            rewardAmount = challengeData.GetLong(RewardAmountKey, DefaultRewardAndProgress);
            goal = challengeData.GetLong(GoalKey, DefaultRewardAndProgress);
            // Must follow the goal read above, because with goal still 0 the setter would leave
            // progressPercent at 0.
            currentProgress = challengeData.GetLong(CurrentProgressKey, DefaultRewardAndProgress);

            // If no requirements dictionary comes back, Requirements logs an error and keeps both
            // minimums at 0, which makes this an any-table challenge.
            requirements = new Requirements(challengeData.GetDictionaryCheckable<CheckableDictionary>(RequirementsKey));

            localizedTunedDescription = challengeData.GetString(LocalizedTunedDescriptionKey, string.Empty);
            challengeIconName = challengeData.GetString(ChallenegIconName, string.Empty);
        }

        public bool IsCashChallenge()
        {
            // A nonzero minBigBlind marks a cash challenge. This is checked apart from minBuyIn,
            // so a challenge with both minimums set also counts as a Sit-n-Go one.
            return requirements.minBigBlind != Requirements.DefaultMinBigBlind;
        }

        public bool IsSitNGoChallenge()
        {
            return requirements.minBuyIn != Requirements.DefaultMinBuyin;
        }

        public bool IsAnyTableChallenge()
        {
            // True only when both minimums are 0, so it is never true together with either check
            // above.
            return requirements.minBuyIn == Requirements.DefaultMinBuyin && requirements.minBigBlind == Requirements.DefaultMinBigBlind;
        }

        public override string ToString()
        {
            string stringRepresentation = "[ChallengeModel: id={0}, bucketId={1}, challengeType={2}, isDaily={3}, status={4}, expirationTimestamp={5}, deltaExpirationTime={6}, rewardAmount={7}, goal={8}, requirements={9}, currentProgress={10}]";
            // deltaExpirationTime is computed at call time, so two calls can print different
            // remaining seconds.
            return string.Format(stringRepresentation, id, bucketId, challengeType, isDaily, status.ToString(), expirationTimestamp, deltaExpirationTime, rewardAmount, goal, requirements, currentProgress, challengeIconName);
        }
    }
}
