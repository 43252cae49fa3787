using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Challenges.DataModels
{
    //Challenge Type Info
    public class SupportedChallengeType
    {
        public string challengeType = string.Empty;           // string with the type
        public string localizedName = string.Empty;           // Name Key Localized for the type
        public string localizedDescription = string.Empty;    // Description Key Localized for the type
        public string progressLocKey = string.Empty;          // String key for the Localization file to be selected 
        /// <summary>
        /// Kept as text rather than the enum. It defaults to "Invalid", the name of
        /// SupportedDestinations.Invalid.
        /// </summary>
        public string destination = SupportedDestinations.Invalid.ToString();                // String to keep the destination name
        /// <summary>
        /// Both limiters default to 0 when their key is missing.
        /// </summary>
        public int weeklyNotificationRateLimiter;             // How often can we show dust ticket notifications for challenges of this type,  in a weekly basis
        public int dailyNotificationRateLimiter;              // How often can we show dust ticket notifications for challenges of this type,  in a daily basis

        public const string LocalizedNameKey = "locName";
        public const string LocalizedDescriptionKey = "locDescription";
        public const string ProgressLocKey = "ProgressLocKey";
        public const string Destinationkey = "Destination";
        public const string WeeklyLimiterKey = "WeeklyLimiterKey";
        public const string DailyLimiterKey = "DailyLimiterKey";
        public const int DefaultNotificationLimiterValue = 0;

        // Challenge Destination Info
        public enum SupportedDestinations
        {
            Invalid = 0,
            CashTableStakes = 1,
            SngTableStakes = 2,
            AnyTableStakes = 3,
        }

        public SupportedChallengeType(string type, CheckableDictionary challengeType)
        {
            // A null dictionary leaves challengeType empty even though a type was passed, and
            // destination stays "Invalid".
            if (challengeType == null)
            {
                Log.instance.Error("ChallengesError: Null challengeType while trying to initialize a new instance of SupportedChallengeType in challenges.");
                return;
            }
            // The type argument is the caller's key for this entry. The parameter named
            // challengeType is the per-type data dictionary, not this field.
            this.challengeType = type;
            this.localizedName = challengeType.GetString(LocalizedNameKey, string.Empty);
            this.localizedDescription = challengeType.GetString(LocalizedDescriptionKey, string.Empty);
            this.progressLocKey = challengeType.GetString(ProgressLocKey, string.Empty);
            // A missing Destination key falls back to the same "Invalid" text as the field
            // default.
            this.destination = challengeType.GetString(Destinationkey, SupportedDestinations.Invalid.ToString());
            this.weeklyNotificationRateLimiter = challengeType.GetInt(WeeklyLimiterKey, DefaultNotificationLimiterValue);
            this.dailyNotificationRateLimiter = challengeType.GetInt(DailyLimiterKey, DefaultNotificationLimiterValue);
        }
    }
}
