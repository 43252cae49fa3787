/*
 * Defines the server call that fetches progressive lucky bonus data and the response keys the
 * feature reads and validates.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.ProgressiveLuckyBonus
{
	public class ProgressiveLuckyBonusRequest : AjaxRequest
	{
        /// <summary>
        /// The feature accepts a response only when all six of these keys are present.
        /// </summary>
        public const string VipBonusKey = "vipBonus";
        public const string DailyBonusKey = "dailyBonus";
        public const string CurrentStreakKey = "currentStreak";
        public const string PreviousStreakKey = "previousStreak";
        public const string LocalNotificationTimeLeftKey = "lnTimeLeft";
        public const string NextStreakTimestampKey = "nextRolloverTimestamp";

		public ProgressiveLuckyBonusRequest() : base("ProgressiveLuckyBonus_Get")
		{
		}
	}
}
