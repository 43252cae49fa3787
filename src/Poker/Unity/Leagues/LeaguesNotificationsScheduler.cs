/*
 * Keeps the leagues local notifications scheduled or cancelled to match the user's leagues opt-in
 * setting. Start requests the notification settings, and when they arrive with the leagues setting
 * on, it requests the leagues feature, whose arrival schedules the notifications. Mid-week,
 * come-back and end-of-season notifications are scheduled at once, while end-of-interval is
 * deferred to the next bucket leaderboard change whenever the user status is NeedMoreInfo. A
 * settings listener schedules or cancels everything each time the leagues toggle flips. OnDestroy
 * cancels both pending feature requests and removes both event handlers this class may have added.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Leagues;
using Wellezo.Poker.Notifications;

namespace Wellezo.Poker.Unity.Leagues
{
	public class LeaguesNotificationsScheduler : Behavior
	{
		/// <summary>
		/// The four types CancelNotifications cancels by id; a leagues type scheduled below but not
		/// listed here would stay scheduled after the user opts out.
		/// </summary>
		private static readonly IEnumerable<LocalNotificationType> LeaguesNotificationTypes = new LocalNotificationType[]
		{
			LocalNotificationType.LEAGUES_COME_BACK,
			LocalNotificationType.LEAGUES_END_OF_INTERVAL,
			LocalNotificationType.LEAGUES_END_OF_SEASON,
			LocalNotificationType.LEAGUES_MID_WEEK
		};

		/// <summary>
		/// Starts as a no-op cancelable so OnDestroy can call Cancel unconditionally, even if the
		/// request was never made.
		/// </summary>
		private Wellezo.Casino.Utility.ICancelable notificationSettingsFeatureRequest = Wellezo.Casino.Utility.EmptyCancelable.Instance;

		private Wellezo.Casino.Utility.ICancelable leaguesFeatureRequest = Wellezo.Casino.Utility.EmptyCancelable.Instance;

		private void Start()
		{
			notificationSettingsFeatureRequest = Wellezo.Casino.CasinoApp.instance.features.Request<NotificationSettings>(NotificationSettingsInitialized);
		}

		private void OnDestroy()
		{
			notificationSettingsFeatureRequest.Cancel();
			leaguesFeatureRequest.Cancel();
			
			// ScheduleNotifications may have left OnBucketLeaderboardChanged subscribed while
			// waiting on NeedMoreInfo; removing it stops the feature calling into a destroyed
			// component. Removing a handler that was never added does nothing.
			LeaguesFeature leaguesFeature = Wellezo.Casino.CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature != null)
			{
				leaguesFeature.BucketLeaderboardChanged -= OnBucketLeaderboardChanged;
			}
	
			// Undoes the subscription made in NotificationSettingsInitialized, reached through the
			// cached settings instance.
			Wellezo.Casino.CasinoApp.instance.features.InvokeOnCached<NotificationSettings>(delegate(NotificationSettings settings)
			{
				settings.NotificationSettingChanged -= OnNotificationSettingChanged;
			});
		}

		private void NotificationSettingsInitialized(NotificationSettings settings)
		{
			// With the setting off at startup, the leagues feature is not requested at all; a
			// later switch to on reaches ScheduleNotifications, which uses only the cached feature
			// and returns if it is not cached.
			if (settings.GetNotificationSetting(NotificationOptInType.LeaguesNotification))
			{
				leaguesFeatureRequest = Wellezo.Casino.CasinoApp.instance.features.Request<LeaguesFeature>(LeaguesFeatureInitialized);
			}
			else
			{
				Wellezo.Casino.Log.instance.Channel("LeaguesFeature", "Leagues notification setting not enabled, not scheduling local notifs.");
			}
			
			// Subscribed in both branches so a later toggle in either direction is still heard.
			settings.NotificationSettingChanged += OnNotificationSettingChanged;
		}

		private void OnNotificationSettingChanged(NotificationOptInType type, bool newValue)
		{
			if (type != NotificationOptInType.LeaguesNotification)
			{
				// Only care about Leagues setting changes
				return;
			}

			// On schedules the notifications again and off cancels all four listed types, so
			// repeated toggling keeps the scheduled set in step with the setting.
			if (newValue == true)
			{
				ScheduleNotifications();
			}
			else
			{
				CancelNotifications();
			}
		}

		private void LeaguesFeatureInitialized(LeaguesFeature leaguesFeature)
		{
			ScheduleNotifications();
		}

		private void ScheduleNotifications()
		{
			// Every schedule method below re-reads the cached feature itself, so each can also be
			// called alone, as OnBucketLeaderboardChanged does.
			LeaguesFeature leaguesFeature = Wellezo.Casino.CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature == null)
			{
				// Leagues is disabled, so no LN to schedule
				return;
			}

			// Schedule the ones that don't need to wait for the BucketResponse
			ScheduleMidWeekLocalNotification();
			ScheduleComeBackLocalNotification();
			ScheduleEndOfSeasonLocalNotification();

			// While the status is NeedMoreInfo, end-of-interval waits for the next
			// BucketLeaderboardChanged; that handler removes itself, so one deferral yields at
			// most one scheduling.
			if (leaguesFeature.currentUserStatus == LeaguesFeature.UserStatus.NeedMoreInfo)
			{
				leaguesFeature.BucketLeaderboardChanged += OnBucketLeaderboardChanged;
			}
			else
			{
				ScheduleEndOfIntervalLocalNotification();
			}
		}
		
		private void CancelNotifications()
		{
			// Dropping the deferred handler here keeps a later leaderboard change from scheduling
			// end-of-interval after the user has opted out.
			LeaguesFeature leaguesFeature = Wellezo.Casino.CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature != null)
			{
				leaguesFeature.BucketLeaderboardChanged -= OnBucketLeaderboardChanged;
			}
			foreach (var notificationType in LeaguesNotificationTypes)
			{
				Wellezo.Casino.Singleton<Wellezo.Casino.Unity.Notifications.CasinoNotificationManager>.instance.CancelScheduledNotification(notificationType.GetId());
			}
		}

		private void OnBucketLeaderboardChanged()
		{
			LeaguesFeature leaguesFeature = Wellezo.Casino.CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature == null)
			{
				Wellezo.Casino.Log.instance.Error("LeaguesNotificationScheduler_OnBucketLeaderboardChanged: Leagues Feature is null");
				return;
			}

			// Unsubscribed before scheduling so later leaderboard changes do not schedule
			// end-of-interval again.
			leaguesFeature.BucketLeaderboardChanged -= OnBucketLeaderboardChanged;
			ScheduleEndOfIntervalLocalNotification();
		}

		private void ScheduleEndOfIntervalLocalNotification()
		{
			LeaguesFeature leaguesFeature = Wellezo.Casino.CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature == null)
			{
				Wellezo.Casino.Log.instance.Error("LeaguesNotificationScheduler_ScheduleEndOfIntervalLocalNotification: Leagues Feature is null");
				return;
			}
			if (!leaguesFeature.isEndOfIntervalNotificationEnabled)
			{
				Wellezo.Casino.Log.instance.Channel("LeaguesFeature", "LeaguesNotificationScheduler: End of Interval LN is not enabled.");
				return;
			}
			if (leaguesFeature.interval == null)
			{
				Wellezo.Casino.Log.instance.Channel("LeaguesFeature", "LeaguesNotificationScheduler: We can't schedule End of Interval LN when interval is null.");
				return;
			}
			// Remaining time is cut to whole seconds and compared with the threshold; with a
			// threshold of 7200 and 3600 seconds left, nothing is scheduled.
			long intervalSecondsLeft = (long)leaguesFeature.interval.timeRemainingInSeconds;
			if (intervalSecondsLeft < leaguesFeature.endOfIntervalNotifThresholdInSeconds)
			{
				Wellezo.Casino.Log.instance.Channel("LeaguesFeature", "LeaguesNotificationScheduler: Under the End of Interval Threshold. Don't schedule End of Interval LN.");
				return;
			}

			var casinoLocalNotif = new Wellezo.Casino.Unity.Notifications.CasinoLocalNotification();
			casinoLocalNotif.alertTitle = "leagues.notifications.title".ZLocalize();
			// The same hour count is passed into the localized body, so the text agrees with the
			// fire-date offset computed below.
			casinoLocalNotif.alertBody = "leagues.notifications.android.endOfInterval.body".ZLocalize((int)leaguesFeature.endOfIntervalNotifHoursBefore);

			var notificationDate = leaguesFeature.interval.intervalEnd;
			// Fire date is the interval end minus endOfIntervalNotifHoursBefore hours; an interval
			// ending at 18:00 with 24 hours before fires at 18:00 the day before.
			notificationDate = notificationDate.AddHours(0 - leaguesFeature.endOfIntervalNotifHoursBefore);
			casinoLocalNotif.fireDate = notificationDate;
			casinoLocalNotif.id = LocalNotificationType.LEAGUES_END_OF_INTERVAL.GetId();
			casinoLocalNotif.family = LocalNotificationType.LEAGUES_END_OF_INTERVAL.GetFamily();
			casinoLocalNotif.category = LocalNotificationType.LEAGUES_END_OF_INTERVAL.GetCategory();
			
			Wellezo.Casino.Log.instance.Channel("LeaguesFeature", "LeaguesNotificationScheduler: Sending End Of Interval Local Notif - AlertTitle={0}, AlertBody={1}, FireDate={2}", casinoLocalNotif.alertTitle, casinoLocalNotif.alertBody, casinoLocalNotif.fireDate.ToString());
			Wellezo.Casino.Unity.Notifications.CasinoNotificationManager.instance.ScheduleLocalNotification(casinoLocalNotif);
			Wellezo.Casino.Tracking.ZTrack.ZTrackPhpWrapper.instance.AppendCounter("flow", null, "local_notif", "leagues", "end_of_week", null, "scheduled");
		}

		private void ScheduleMidWeekLocalNotification()
		{
			LeaguesFeature leaguesFeature = Wellezo.Casino.CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature == null)
			{
				Wellezo.Casino.Log.instance.Error("LeaguesNotificationScheduler_ScheduleMidWeekLocalNotification: Leagues Feature is null");
				return;
			}
			if (!leaguesFeature.isMidWeekNotificationEnabled)
			{
				Wellezo.Casino.Log.instance.Channel("LeaguesFeature", "LeaguesNotificationScheduler: Mid Week LN is not enabled.");
				return;
			}

			var casinoLocalNotif = new Wellezo.Casino.Unity.Notifications.CasinoLocalNotification();
			casinoLocalNotif.alertTitle = "leagues.notifications.title".ZLocalize();
			casinoLocalNotif.alertBody = "leagues.notifications.android.midWeek.body".ZLocalize();
			
			// Today at midWeekNotifHourOfDay:00 local time; the hour must be 0 to 23 or the
			// DateTime constructor throws.
			DateTime notificationDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, leaguesFeature.midWeekNotifHourOfDay, 0, 0, DateTimeKind.Local);
			// At least one day is added before the search, so the fire date is 1 to 7 days ahead
			// and never today: Monday targeting Wednesday gives two days, Wednesday targeting
			// Wednesday gives seven.
			notificationDate = notificationDate.AddDays(1);

			// Find the next valid Day
			while (notificationDate.DayOfWeek != leaguesFeature.midWeekNotifDayOfWeek)
			{
				notificationDate = notificationDate.AddDays(1);
			}
			casinoLocalNotif.fireDate = notificationDate;
			casinoLocalNotif.id = LocalNotificationType.LEAGUES_MID_WEEK.GetId();
			casinoLocalNotif.family = LocalNotificationType.LEAGUES_MID_WEEK.GetFamily();
			casinoLocalNotif.category = LocalNotificationType.LEAGUES_MID_WEEK.GetCategory();
			
			Wellezo.Casino.Log.instance.Channel("LeaguesFeature", "LeaguesNotificationScheduler: Sending Mid Week Local Notif - AlertTitle={0}, AlertBody={1}, FireDate={2}", casinoLocalNotif.alertTitle, casinoLocalNotif.alertBody, casinoLocalNotif.fireDate.ToString());
			Wellezo.Casino.Unity.Notifications.CasinoNotificationManager.instance.ScheduleLocalNotification(casinoLocalNotif);
			Wellezo.Casino.Tracking.ZTrack.ZTrackPhpWrapper.instance.AppendCounter("flow", null, "local_notif", "leagues", "mid_week", null, "scheduled");
		}

		private void ScheduleComeBackLocalNotification()
		{
			LeaguesFeature leaguesFeature = Wellezo.Casino.CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature == null)
			{
				Wellezo.Casino.Log.instance.Error("LeaguesNotificationScheduler_ScheduleComeBackLocalNotification: Leagues Feature is null");
				return;
			}
			if (!leaguesFeature.isComeBackNotificationEnabled)
			{
				Wellezo.Casino.Log.instance.Channel("LeaguesFeature", "LeaguesNotificationScheduler: Come Back LN is not enabled.");
				return;
			}

			var casinoLocalNotif = new Wellezo.Casino.Unity.Notifications.CasinoLocalNotification();
			casinoLocalNotif.alertTitle = "leagues.notifications.title".ZLocalize();
			casinoLocalNotif.alertBody = "leagues.notifications.android.comeBack.body".ZLocalize();
			
			// Unlike the mid-week date, this one is built from UTC now; comeBackNotifDaysFromNow
			// of 3 fires three days from this moment.
			DateTime notificationDate = DateTime.UtcNow;
			notificationDate = notificationDate.AddDays(leaguesFeature.comeBackNotifDaysFromNow);
			casinoLocalNotif.fireDate = notificationDate;
			casinoLocalNotif.id = LocalNotificationType.LEAGUES_COME_BACK.GetId();
			casinoLocalNotif.family = LocalNotificationType.LEAGUES_COME_BACK.GetFamily();
			casinoLocalNotif.category = LocalNotificationType.LEAGUES_COME_BACK.GetCategory();
			
			Wellezo.Casino.Log.instance.Channel("LeaguesFeature", "LeaguesNotificationScheduler: Sending Come Back Local Notif - AlertTitle={0}, AlertBody={1}, FireDate={2}", casinoLocalNotif.alertTitle, casinoLocalNotif.alertBody, casinoLocalNotif.fireDate.ToString());
			Wellezo.Casino.Unity.Notifications.CasinoNotificationManager.instance.ScheduleLocalNotification(casinoLocalNotif);
			Wellezo.Casino.Tracking.ZTrack.ZTrackPhpWrapper.instance.AppendCounter("flow", null, "local_notif", "leagues", "come_back", null, "scheduled");
		}

		private void ScheduleEndOfSeasonLocalNotification()
		{
			LeaguesFeature leaguesFeature = Wellezo.Casino.CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
			if (leaguesFeature == null)
			{
				Wellezo.Casino.Log.instance.Error("LeaguesNotificationScheduler_ScheduleEndOfSeasonLocalNotification: Leagues Feature is null");
				return;
			}
			if (!leaguesFeature.isEndOfSeasonNotificationEnabled)
			{
				Wellezo.Casino.Log.instance.Channel("LeaguesFeature", "LeaguesNotificationScheduler: End of Season LN is not enabled.");
				return;
			}
			if (leaguesFeature.season == null)
			{
				Wellezo.Casino.Log.instance.Channel("LeaguesFeature", "LeaguesNotificationScheduler: We can't schedule End of Season LN when season is null.");
				return;
			}
			
			// Seasons whose end is earlier than the current epoch second are skipped; an end time
			// equal to now still goes on to schedule.
			long currentTimeInSeconds = (long)Wellezo.Casino.Utility.CasinoUtility.CurrentEpochTimeSeconds();
			// if the end of the current season is before now, don't bother to schedule
			if (leaguesFeature.season.endTimeInSeconds < currentTimeInSeconds)
			{
				Wellezo.Casino.Log.instance.Channel("LeaguesFeature", "LeaguesNotificationScheduler: Season already ended: this.season.endTimeInSeconds={0}, currentEpochTimeInSeconds={1}", leaguesFeature.season.endTimeInSeconds, currentTimeInSeconds);
				return;
			}
			var casinoLocalNotif = new Wellezo.Casino.Unity.Notifications.CasinoLocalNotification();
			casinoLocalNotif.alertTitle = "leagues.notifications.title".ZLocalize();
			casinoLocalNotif.alertBody = "leagues.notifications.android.endOfSeason.body".ZLocalize();
			
			// End-of-season fires endOfSeasonNotifDaysAfter days after the season end, found by
			// adding endTimeInSeconds to the epoch start date.
			DateTime notificationDate = Wellezo.Casino.Utility.CasinoUtility.UnixEpochStartDate();
			
			notificationDate = notificationDate.AddSeconds(leaguesFeature.season.endTimeInSeconds);
			notificationDate = notificationDate.AddDays(leaguesFeature.endOfSeasonNotifDaysAfter);
			
			casinoLocalNotif.fireDate = notificationDate;
			casinoLocalNotif.id = LocalNotificationType.LEAGUES_END_OF_SEASON.GetId();
			casinoLocalNotif.family = LocalNotificationType.LEAGUES_END_OF_SEASON.GetFamily();
			casinoLocalNotif.category = LocalNotificationType.LEAGUES_END_OF_SEASON.GetCategory();
			
			Wellezo.Casino.Log.instance.Channel("LeaguesFeature", "LeaguesNotificationScheduler: Sending End Of Season Local Notif - AlertTitle={0}, AlertBody={1}, FireDate={2}", casinoLocalNotif.alertTitle, casinoLocalNotif.alertBody, casinoLocalNotif.fireDate.ToString());
			Wellezo.Casino.Unity.Notifications.CasinoNotificationManager.instance.ScheduleLocalNotification(casinoLocalNotif);
			Wellezo.Casino.Tracking.ZTrack.ZTrackPhpWrapper.instance.AppendCounter("flow", null, "local_notif", "leagues", "end_of_season", null, "scheduled");
		}
	}
}
