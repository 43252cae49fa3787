/*
 * Fetches the player's progressive lucky bonus streak from the server, checks the response, and
 * turns it into display strings, tracking data and a local reminder notification. ValidateResponse
 * first requires the keys and sane streak ranges. On success HandleSuccess stores the levels,
 * formats the daily and VIP percentages, reports the streak, then loads notification settings to
 * schedule the reminder. Before initialization, or when nothing listens on
 * DataNowReadyForPopupDelegate, a result finishes initialization; otherwise it goes to that
 * listener. UpdatePreviousStreakAfterPlayerHasSeenPopup is the caller's way to mark the new level
 * as seen.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.Notifications;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Poker.Notifications;
using Log = Wellezo.Casino.Log;

namespace Wellezo.Poker.Features.ProgressiveLuckyBonus
{
    [CasinoFeature(ProgressiveLuckyBonusFeature.Name)]
    public class ProgressiveLuckyBonusFeature : AjaxFeature
    {
        public delegate void ProgressiveDataUpdateFromServerHandler(bool success);
        /// <summary>
        /// Raised with true or false when a response is handled after initialization; while it has
        /// no subscribers, results go to FinishInitialization instead.
        /// </summary>
        public event ProgressiveDataUpdateFromServerHandler DataNowReadyForPopupDelegate;

        /// <summary>
        /// Percent values already scaled by 100, so a server value of 0.05 is stored as 5;
        /// rawCurrentStreakValue is the entry for the current streak day.
        /// </summary>
        public float rawVipBonus { get; private set; }
        public float rawCurrentStreakValue { get; private set; }

        /// <summary>
        /// Localized percentage text, meaningful only when hasValidVipBonus is true, since a
        /// response with no bonus does not overwrite it.
        /// </summary>
        public string vipBonus { get; private set; }
        public bool hasValidVipBonus
        {
            get
            {
                return hasVipBonus;
            }
        }

        /// <summary>
        /// One formatted entry per element of the server's daily bonus array, in order; index
        /// currentStreakLevel - 1 holds the current day's value.
        /// </summary>
        public List<string> dailyStreakValues { get; private set; }
        public string currentDailyStreakValue { get; private set; }

        /// <summary>
        /// After validation current is 1 to 7 and previous is 0 up to current; before any response
        /// they hold 0 and -1.
        /// </summary>
        public int currentStreakLevel { get; private set; }
        public int previousStreakLevel { get; private set; }

        public long nextRolloverTimestamp { get; private set; }

        public const string Name = "feature.UnifiedClient.ProgressiveLuckyBonus";
        public const string Channel = "ProgressiveLuckyBonus";
        /// <summary>
        /// Fallback passed to the readers so a missing current streak or notification time reads as
        /// -1 and fails validation.
        /// </summary>
        public const int InvalidResponseValue = -1;

        public const string MultiplierPercentLocKey = "plb.multiplierPercent";
        private const string LocalNotificationTitleLocKey = "plb.luckybonus.ln.title";
        private const string LocalNotificationBodyLocKey = "plb.luckybonus.ln.body";

        private const string ZTrackCounter = "progressive_lucky_bonus";
        private const string ZTrackKingdom = "streak_update";
        private const string ZTrackPhylum = "app_entry";

        /// <summary>
        /// A VIP bonus string equal to this means the player has no VIP bonus.
        /// </summary>
        public const string DefaultLoyaltyBenefitPercentage = "0";
        public const int DefaultCurrentStreakLevel = 0;
        public const int DefaultPreviousStreakLevel = -1;
        /// <summary>
        /// Upper bound for both streak levels in validation.
        /// </summary>
        private const int ExpectedLengthOfDailyStreakValues = 7;
        /// <summary>
        /// Multiplier applied to server values before formatting, so 0.25 becomes 25.
        /// </summary>
        private const int PercentageOneHundredScale = 100;

        private bool hasVipBonus = false;
        /// <summary>
        /// Taken from the response and used as the notification fire time, read as Unix seconds.
        /// </summary>
        private long localNotificationTimeLeft;
        private LocalNotificationType progressiveLuckyBonusLn = LocalNotificationType.PROGRESSIVE_LUCKY_BONUS;

        /// <summary>
        /// Returns a fresh request each time; no request object is reused.
        /// </summary>
        protected override AjaxRequest GetRequest()
        {
            Singleton<Log>.instance.Channel(Channel, "GetRequest - Feature ajax request initalizated");
            return new ProgressiveLuckyBonusRequest();
        }

        /// <summary>
        /// Sends a new request wired to the same validation and handlers, so after initialization
        /// the outcome reaches a DataNowReadyForPopupDelegate listener if one is attached.
        /// </summary>
        public void UpdateProgressionFromServer()
        {
            ProgressiveLuckyBonusRequest request = new ProgressiveLuckyBonusRequest();
            request.Send(ValidateResponse, HandleSuccess, HandleFailure);
        }

        /// <summary>
        /// A response counts only if it succeeded with non-empty data and CheckResponseData accepts
        /// every field.
        /// </summary>
        protected override bool ValidateResponse(AjaxResponse response)
        {
            if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }
            return CheckResponseData(response);
        }

        /// <summary>
        /// Sets the default streak and text values, then hands over to the base initialization.
        /// </summary>
        protected override void Init()
        {
            InitializePrivateVariables();
            base.Init();
        }

        private void InitializePrivateVariables()
        {
            // Guarded so a repeat Init after initialization keeps the values from the last
            // response.
            if (!isInitialized)
            {
                currentDailyStreakValue = string.Empty;
                vipBonus = string.Empty;
                previousStreakLevel = DefaultPreviousStreakLevel;
                currentStreakLevel = DefaultCurrentStreakLevel;
            }
        }

        /// <summary>
        /// All six keys must be present, current streak must be 1 to 7, and previous streak 0 to 7
        /// and not above current. Example: previous 2 with current 3 passes; previous 4 with
        /// current 3 fails, as does current 0.
        /// </summary>
        private bool CheckResponseData(AjaxResponse response)
        {
            return response.responseData.Contains(ProgressiveLuckyBonusRequest.VipBonusKey) &&
                response.responseData.Contains(ProgressiveLuckyBonusRequest.DailyBonusKey) &&
                response.responseData.Contains(ProgressiveLuckyBonusRequest.PreviousStreakKey) &&
                response.responseData.Contains(ProgressiveLuckyBonusRequest.CurrentStreakKey) &&
                response.responseData.Contains(ProgressiveLuckyBonusRequest.LocalNotificationTimeLeftKey) &&
                response.responseData.Contains(ProgressiveLuckyBonusRequest.NextStreakTimestampKey) &&
                response.responseData.GetInt(ProgressiveLuckyBonusRequest.CurrentStreakKey, DefaultCurrentStreakLevel) > DefaultCurrentStreakLevel &&
                response.responseData.GetInt(ProgressiveLuckyBonusRequest.CurrentStreakKey, DefaultCurrentStreakLevel) <= ExpectedLengthOfDailyStreakValues &&
                response.responseData.GetInt(ProgressiveLuckyBonusRequest.PreviousStreakKey, DefaultPreviousStreakLevel) > DefaultPreviousStreakLevel &&
                response.responseData.GetInt(ProgressiveLuckyBonusRequest.PreviousStreakKey, DefaultPreviousStreakLevel) <= ExpectedLengthOfDailyStreakValues &&
                response.responseData.GetInt(ProgressiveLuckyBonusRequest.PreviousStreakKey, DefaultPreviousStreakLevel) <= response.responseData.GetInt(ProgressiveLuckyBonusRequest.CurrentStreakKey, DefaultCurrentStreakLevel) &&
                VerifyRequiredDataSpecifics(response.responseData);
        }

        protected override void HandleSuccess(AjaxResponse response)
        {

            Singleton<Log>.instance.Channel(Channel, "HandleSuccess - Feature ajax request passed validation.");

            CheckableList dailyStreak = response.responseData.GetArrayCheckable<CheckableList>(ProgressiveLuckyBonusRequest.DailyBonusKey);
            string vipBonusValue = response.responseData.GetString(ProgressiveLuckyBonusRequest.VipBonusKey, string.Empty);

            previousStreakLevel = response.responseData.GetInt(ProgressiveLuckyBonusRequest.PreviousStreakKey, DefaultPreviousStreakLevel);
            // Must be stored before InitializeStreakPercentageValues, which picks the current
            // day's entry by comparing each index with currentStreakLevel - 1.
            currentStreakLevel = response.responseData.GetInt(ProgressiveLuckyBonusRequest.CurrentStreakKey, InvalidResponseValue);
            localNotificationTimeLeft = response.responseData.GetLong(ProgressiveLuckyBonusRequest.LocalNotificationTimeLeftKey, -1);

            InitializeStreakPercentageValues(dailyStreak);
            InitializeVipPercentageValues(vipBonusValue);

            nextRolloverTimestamp = response.responseData.GetLong(ProgressiveLuckyBonusRequest.NextStreakTimestampKey, -1);

            // Runs after the levels are stored so the report carries this response's values.
            TrackStreakProgress();
            // Must follow the read of localNotificationTimeLeft above, which sets the reminder's
            // fire time.
            InitializeLocalNotificationSettings();

            // After initialization a subscribed listener gets the result; before that, or with no
            // listener, the result completes feature initialization.
            if(DataNowReadyForPopupDelegate != null && isInitialized)
            {
                DataNowReadyForPopupDelegate(true);
            }
            else
            {
                FinishInitialization(true);
            }
        }

        /// <summary>
        /// Second check on the same dictionary: rejects -1 for previous streak, current streak and
        /// notification time, the fallbacks that stand for a missing key.
        /// </summary>
        private bool VerifyRequiredDataSpecifics(CheckableDictionary dailyStreakData)
        {
            return dailyStreakData != null &&
                    dailyStreakData.GetInt(ProgressiveLuckyBonusRequest.PreviousStreakKey, DefaultPreviousStreakLevel) != DefaultPreviousStreakLevel &&
                    dailyStreakData.GetInt(ProgressiveLuckyBonusRequest.CurrentStreakKey, InvalidResponseValue) != InvalidResponseValue &&
                    dailyStreakData.GetLong(ProgressiveLuckyBonusRequest.LocalNotificationTimeLeftKey, InvalidResponseValue) != InvalidResponseValue;
        }

        /// <summary>
        /// Routes like HandleSuccess but with false, and leaves every stored value from earlier
        /// responses in place.
        /// </summary>
        protected override void HandleFailure(AjaxResponse response)
        {
            Singleton<Log>.instance.Channel(Channel, "HandleFailure - Feature ajax request failed validation.");

            if(DataNowReadyForPopupDelegate != null && isInitialized)
            {
                DataNowReadyForPopupDelegate(false);
            }
            else
            {
                FinishInitialization(false);
            }
        }

        /// <summary>
        /// Each string is parsed with invariant culture, so "0.05" reads the same under every
        /// device locale, then scaled and localized. Example: currentStreakLevel 3 with entries
        /// "0.01", "0.02", "0.05" fills three formatted values, and index 2 sets
        /// rawCurrentStreakValue to 5. If no index matches, the current values from the last
        /// response stay.
        /// </summary>
        private void InitializeStreakPercentageValues(CheckableList dailyStreakData)
        {
            // The list is created once and refilled, not replaced, across responses.
            if (dailyStreakValues == null)
            {
                dailyStreakValues = new List<string>();
            }
            dailyStreakValues.Clear();

            for (int i = 0; i < dailyStreakData.Count; i++)
            {
                float rawValue = Convert.ToSingle(dailyStreakData.GetString(i, string.Empty), System.Globalization.CultureInfo.InvariantCulture) * PercentageOneHundredScale;
                string formattedValue = FormatWithPercentage(rawValue);
                dailyStreakValues.Add(formattedValue);

                if (i == (currentStreakLevel - 1))
                {
                    rawCurrentStreakValue = rawValue;
                    currentDailyStreakValue = formattedValue;
                }
            }
        }

        /// <summary>
        /// hasVipBonus is reset on each call, so a value of "0" turns the bonus off while
        /// rawVipBonus and vipBonus keep their last values; callers should check hasValidVipBonus
        /// first.
        /// </summary>
        private void InitializeVipPercentageValues(string vipBonusValue)
        {
            hasVipBonus = false;
            if (vipBonusValue != null && vipBonusValue != DefaultLoyaltyBenefitPercentage)
            {
                hasVipBonus = true;
                // Scaled by 100, the same as the daily values.
                rawVipBonus = Convert.ToSingle(vipBonusValue, System.Globalization.CultureInfo.InvariantCulture) * PercentageOneHundredScale;
                vipBonus = FormatWithPercentage(rawVipBonus);
            }
        }

        /// <summary>
        /// Localizes through the multiplier key with the percent number as its argument.
        /// </summary>
        private string FormatWithPercentage(float percentage)
        {
            return ExtensionMethods.ZLocalize(MultiplierPercentLocKey, percentage);
        }

        /// <summary>
        /// Scheduling continues in OnNotificationSettingsLoaded once the settings feature is
        /// delivered.
        /// </summary>
        private void InitializeLocalNotificationSettings()
        {
            CasinoApp.instance.features.Request<NotificationSettings>(OnNotificationSettingsLoaded, false);
        }

        private void OnNotificationSettingsLoaded(NotificationSettings settings)
        {
            // Unsubscribing first keeps repeated successful responses from attaching the handler
            // more than once.
            settings.NotificationSettingChanged -= OnNotificationSettingChanged;
            settings.NotificationSettingChanged += OnNotificationSettingChanged;
            // The reminder is scheduled only when the player has opted in to local notifications.
            if(settings.GetNotificationSetting(NotificationOptInType.LocalNotification))
            {
                ScheduleNotification();
            }
        }

        /// <summary>
        /// Only an opt-out is handled, by cancelling the pending reminder; opting back in schedules
        /// nothing until the next successful response.
        /// </summary>
        private void OnNotificationSettingChanged(NotificationOptInType type, bool newValue)
        {
            if(type == NotificationOptInType.LocalNotification && !newValue)
            {
                Singleton<CasinoNotificationManager>.instance.CancelScheduledNotification(progressiveLuckyBonusLn.GetId());
            }
        }

        private void ScheduleNotification()
        {
            // Cancelling the same id first replaces any earlier reminder of this type instead of
            // adding a second.
            Singleton<CasinoNotificationManager>.instance.CancelScheduledNotification(progressiveLuckyBonusLn.GetId());
            CasinoLocalNotification notification = new CasinoLocalNotification();
            notification.alertTitle = ExtensionMethods.ZLocalize(LocalNotificationTitleLocKey);
            notification.alertBody = ExtensionMethods.ZLocalize(LocalNotificationBodyLocKey);
            notification.fireDate = ExtensionMethods.FromUnixTimeInSeconds(localNotificationTimeLeft);
            notification.id = progressiveLuckyBonusLn.GetId();
            notification.family = progressiveLuckyBonusLn.GetFamily();
            notification.category = progressiveLuckyBonusLn.GetCategory();

            Singleton<Log>.instance.Channel(Channel, "ProgressiveLuckyBonus.ScheduleNotification - Sending streak expiration warning Local Notification - AlertTitle={0}, AlertBody={1}, FireDate={2}", notification.alertTitle, notification.alertBody, notification.fireDate.ToString());
            Singleton<CasinoNotificationManager>.instance.ScheduleLocalNotification(notification);
        }

        /// <summary>
        /// Reports the current level as value and the previous level as milestone, for example
        /// value "3" with milestone "2".
        /// </summary>
        private void TrackStreakProgress()
        {
            new ZTrackReport()
                .CounterStrict(ZTrackCounter)
                .KingdomStrict(ZTrackKingdom)
                .PhylumStrict(ZTrackPhylum)
                .ValueStrict(currentStreakLevel.ToString())
                .MilestoneStrict(previousStreakLevel.ToString())
                .Report();
        }

        /// <summary>
        /// Changes only local state: both levels match until the next successful response
        /// overwrites them with server values.
        /// </summary>
        public void UpdatePreviousStreakAfterPlayerHasSeenPopup()
        {
            previousStreakLevel = currentStreakLevel;
        }
    }
}
