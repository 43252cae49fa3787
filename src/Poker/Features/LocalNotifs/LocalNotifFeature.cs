/*
 * Loads local notification entries from the server and schedules them as device notifications when
 * the user allows it. The constructor hooks the notification manager's registration event, and
 * Init requests NotificationSettings to read the opt-in and subscribe to its changes. Scheduling
 * runs only when two static flags are set: ready after a successful load, and notificationsEnabled
 * from the settings. Turning the setting off cancels the daily-bonus id that every scheduled entry
 * shares.
 */
using System;
using Wellezo.Casino;
using Wellezo.Poker.Notifications;
using UnityEngine;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Unity.Notifications;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.LocalNotifs
{
	[CasinoFeature(LocalNotifFeature.Name)]
	public class LocalNotifFeature : EPRequestFeature
	{
		public const string Name = "LocalNotif";
		public const string LogChannel = Name;

		private const string DefaultTitleLocKey = "bucketName.playnow";

		/// <summary>
		/// Static so the static scheduling callback can read the loaded data and flags, which are
		/// shared by all instances.
		/// </summary>
		private static bool ready;
		private static bool notificationsEnabled;
		private static CheckableDictionary localNotificationsData;

		private ICancelable notificationSettingsFeatureRequest = EmptyCancelable.Instance;

		public LocalNotifFeature()
		{
			CasinoNotificationManager.localNotificationRegistration += ScheduleLocalNotifications;
		}

		protected override void Init()
		{
			base.Init();

			// We need to cancel any scheduled notification of this type if the user opts out of receiving notifs
			notificationSettingsFeatureRequest = CasinoApp.instance.features.Request<NotificationSettings>(OnNotificationSettingsLoaded, false);
		}

		protected override void Dispose(bool disposing)
		{
			CasinoNotificationManager.localNotificationRegistration -= ScheduleLocalNotifications;

			// Cancels the settings request if it is still pending. If settings are cached, the
			// change handler is removed from that instance.
			notificationSettingsFeatureRequest.Cancel();
			CasinoApp.instance.features.InvokeOnCached<NotificationSettings>(settings => settings.NotificationSettingChanged -= OnNotificationSettingChanged, null);

			base.Dispose(disposing);
		}

		protected override EPRequest GetRequest()
		{
			return new GetLocalNotifRequest();
		}

		protected override bool ValidateResponse(EPResponse response)
		{
			return EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response);
		}

		protected override void HandleSuccess(EPResponse response)
		{
			// Each key of this dictionary is one notification entry, read later when scheduling.
			localNotificationsData = response.GetResultDictionary();
			ready = true;

			FinishInitialization(true);
		}

		protected override void HandleFailure(EPResponse response)
		{
			// ready is left unchanged, so scheduling stays off after a failed first load.
			FinishInitialization(false);
		}

		private void OnNotificationSettingsLoaded(NotificationSettings settings)
		{
			notificationsEnabled = settings.GetNotificationSetting(NotificationOptInType.LocalNotification);
			settings.NotificationSettingChanged += OnNotificationSettingChanged;
		}

		private void OnNotificationSettingChanged(NotificationOptInType type, bool newValue)
		{
			if (type == NotificationOptInType.LocalNotification)
			{
				notificationsEnabled = newValue;
				if (newValue)
				{
					ScheduleLocalNotifications();
				}
				else
				{
					// Every scheduled entry uses the DAILY_BONUS id, so cancelling that one id
					// targets them.
					CasinoNotificationManager.instance.CancelScheduledNotification(LocalNotificationType.DAILY_BONUS.GetId());
				}
			}
		}

		private static void ScheduleLocalNotifications()
		{
			// Called by the registration event and when the setting turns on. A successful load
			// alone does not schedule anything.
			if (notificationsEnabled && ready)
			{
				ScheduleReceivedNotifications();
			}
		}

		private static void ScheduleReceivedNotifications()
		{
			foreach (var key in localNotificationsData.keys)
			{
				var data = localNotificationsData.GetDictionaryCheckable<CheckableDictionary>(key);

				var notification = new CasinoLocalNotification();
				notification.alertTitle = DefaultTitleLocKey.ZLocalize();
				notification.alertBody = data.GetString("body").ZLocalize();

				// fireIn is a seconds offset from local time at scheduling, e.g. fireIn 3600 at
				// 14:00 fires at 15:00.
				var fireDate = DateTime.Now;
				fireDate = fireDate.AddSeconds(data.GetLong("fireIn"));
				notification.fireDate = fireDate;

				// The counter, kingdom and phylum strings from ztrack are copied into userInfo.
				var trackingData = data.GetDictionaryCheckable<CheckableDictionary>("ztrack");
				notification.userInfo.Add("counter", trackingData.GetString("counter"));
				notification.userInfo.Add("kingdom", trackingData.GetString("kingdom"));
				notification.userInfo.Add("phylum", trackingData.GetString("phylum"));

				notification.id = LocalNotificationType.DAILY_BONUS.GetId();
				notification.family = LocalNotificationType.DAILY_BONUS.GetFamily();
				notification.category = LocalNotificationType.DAILY_BONUS.GetCategory();

				Log.instance.Channel(LogChannel, "[LocalNotifFeature] - Sending Local Notif - AlertTitle={0}, AlertBody={1}, " +
					"FireDate={2}", notification.alertTitle, notification.alertBody, notification.fireDate.ToString());
				CasinoNotificationManager.instance.ScheduleLocalNotification(notification);
			}
		}
	}
}
