/*
 * Fetches sweepstakes settings with one Ajax call and exposes the countdown, prize amount and
 * active flag as read-only properties. A response counts only if it holds a non-empty
 * SweepstakesInfo dictionary; otherwise HandleFailure marks the feature inactive and finishes
 * initialization as failed.
 */
using Wellezo.Casino;
using Wellezo.Casino.Network;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Sweepstakes
{
    [CasinoFeature("Sweepstakes")]
    public class SweepstakesFeature : AjaxFeature
    {
        // Sweepstakes data
        public const string Name = "Sweepstakes";
        /// <summary>
        /// 24 * 60 * 60 = 86400, used when daily_end_time is missing.
        /// </summary>
        public const long DefaultCountDownTime = 24 * 60 * 60;
        public const long DefaultPrizeAmount = 3150000000;
        private const string JsonKey = "SweepstakesInfo";
        private const string DailyEndTimeKey = "daily_end_time";
        private const string PrizeAmountKey = "prize_amount";
        private const string IsActiveKey = "is_active";

        // feature properties
        public long countDownTime { get; private set; } 
        public long prizeAmount { get; private set; } 
        public bool isActive { get; private set; } 

        public SweepstakesFeature() : base()
        {
        }

        protected override AjaxRequest GetRequest()
        {
            return new GetSweepstakesRequest();
        }

        protected override bool ValidateResponse(AjaxResponse response)
        {
            if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }

            JSONDictionary sweepstakesInfo = response.responseData.GetDictionaryCheckable<JSONDictionary>(JsonKey);
            if ((null == sweepstakesInfo) || (sweepstakesInfo.Count <= 0))
            {
                return false;
            }

            return true;
        }

        protected override void HandleFailure(AjaxResponse response)
        {
            Log.instance.Channel(Name, "Request for sweepstakes data failed");

            // countDownTime and prizeAmount keep their current values, 0 if never set.
            isActive = false;
            FinishInitialization(false);
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            Log.instance.Channel(Name, response.ToString());

            JSONDictionary sweepstakesInfo = response.responseData.GetDictionaryCheckable<JSONDictionary>(JsonKey);
            // Each key falls back on its own, so a dictionary holding only is_active still
            // succeeds with the default countdown and prize.
            countDownTime = sweepstakesInfo.GetLong(DailyEndTimeKey, DefaultCountDownTime);
            prizeAmount = sweepstakesInfo.GetLong(PrizeAmountKey, DefaultPrizeAmount);
            // A missing is_active leaves the feature inactive even on success.
            isActive = sweepstakesInfo.GetBool(IsActiveKey, false);

            FinishInitialization(true);
        }
    }
}
