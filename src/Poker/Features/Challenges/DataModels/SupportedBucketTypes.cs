using System.Collections.Generic;

namespace Wellezo.Poker.Features.Challenges.DataModels
{
    /// <summary>
    /// List of supported bucket types in the client.
    /// NOTE: Make sure the 'Dictionary BucketTypeMapping' gets modified along with the change in these strings.
    /// </summary>
public class SupportedBucketTypes
{
        public const string DailyBucket = "dy";
        public const string WeeklyBucket = "wy";
        public const string DailyStreakBucket = "dyst";

        /// <summary>
        /// Maps server bucket codes to enum values; unknown codes have no entry, and Invalid has no
        /// code.
        /// </summary>
        public static Dictionary<string, BucketTypes> BucketTypeMapping = new Dictionary<string, BucketTypes>
        {
            {DailyBucket, BucketTypes.Daily},
            {WeeklyBucket, BucketTypes.Weekly},
            {DailyStreakBucket, BucketTypes.DailyStreak}
        };

        public enum BucketTypes
        {
            /// <summary>
            /// Invalid comes first, so it is the enum's default value.
            /// </summary>
            Invalid,
            Daily,
            Weekly,
            DailyStreak
        }
    }
}
