/*
 * Adapts the Android notification bridge to the platform notification wrapper that feeds
 * CasinoNotificationManager. The constructor picks ADM on Kindle tablets and GCM everywhere else,
 * probes for the icon-badge plugin, and then subscribes to the manager's registration, push and
 * local events. The event handlers turn incoming JSON dictionaries into casino notification
 * objects and pass them to CasinoNotificationManager. Registration state is shared between two
 * methods. RegisterForRemoteNotifications skips GCM registration while a stored token is still
 * fresh. OnRegistrationSucceededEvent stores the token, app version and time that this freshness
 * check reads.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Wellezo.Casino.Config;
using Wellezo.Casino.Platform.Poker.Notifications;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Casino.Unity.Notifications
{
	public class AndroidNotificationWrapper : PlatformNotificationWrapper
	{
		#region Constants
		private const string Channel = "AndroidNotificationWrapper";
		
		/// <summary>
		/// Lever that holds the GCM sender id. An empty value stops registration.
		/// </summary>
		private const string senderIdLeverKey = "feature.UnifiedClient.GoogleCloudMessagingSenderId";
		
		// should be the fully qualified name of the Java class that implements our plugin
		const string BadgingPluginClass = "com.wellezo.livepoker.notifications.AppIconBadger";
		
		// Android Class path to the main Activity from which we will obtain the context
		const string UnityClassPath = "com.unity3d.player.UnityPlayer";
		#endregion
		
		#region Local notifications keys
		public const string DeviceTokenAppVersion = "DeviceTokenAppVersionKey";
		public const string DeviceTokenRegistrationTimeKey = "DeviceTokenRegistrationTimeKey";
		/// <summary>
		/// Despite its region, this is a lever key read from CasinoApp levers, not a local storage
		/// key. Its value is compared against elapsed milliseconds.
		/// </summary>
		public const string DeviceTokenExpiryKey = "feature.UnifiedClient.pnExpiry";
		#endregion
		
		#region Private Members
		
		/// <summary>
		/// Raised with no arguments after a new token has been stored in
		/// OnRegistrationSucceededEvent.
		/// </summary>
		public override event DeviceTokenRegistrationHandler deviceTokenRegistration;
		
		/// <summary>
		/// Filled from per-user storage in RegisterForRemoteNotifications or from a successful
		/// registration, and returned by GetDeviceToken.
		/// </summary>
		private string registrationId;
		
		/// <summary>
		/// Stays null when the Java class is missing or reports that badging is unsupported. In
		/// that case SetAppBadgeNumber does nothing.
		/// </summary>
		private AndroidJavaObject badgingPlugin;
		
		private AndroidNotificationManager androidNotificationManager;
		#endregion

		#region Initialization
		public AndroidNotificationWrapper()
		{			
			// The manager must exist before the Subscribe calls below, because they attach to its
			// events.
			InitializePushNotificationManager();
			
			InitBadgingPlugin();

			SubscribeToRegistrationEvents();
			SubscribeToPushNotificationEvents();
			SubscribeToLocalNotificationEvents();
		}

		private void InitializePushNotificationManager()
		{
			if (DeviceInfo.currentDevice.platformId == DeviceBase.PlatformId.KindleTablet)
			{
				androidNotificationManager = new AndroidNotificationManager(AndroidNotificationManager.PushNotificationService.ADM);
			}
			else
			{
				androidNotificationManager = new AndroidNotificationManager(AndroidNotificationManager.PushNotificationService.GCM);
			}
		}

		private void SubscribeToRegistrationEvents()
		{
			// Register event subscription
			androidNotificationManager.registrationSucceededEvent -= this.OnRegistrationSucceededEvent;
			// Together with the removal just above, this leaves a single subscription even if the
			// method runs again. The other Subscribe methods follow the same pattern.
			androidNotificationManager.registrationSucceededEvent += this.OnRegistrationSucceededEvent;

			androidNotificationManager.registrationFailedEvent -= this.OnRegistrationFailedEvent;
			androidNotificationManager.registrationFailedEvent += this.OnRegistrationFailedEvent;
		}

		private void SubscribeToPushNotificationEvents()
		{
			androidNotificationManager.pushNotificationReceivedEvent -= this.OnPushNotificationReceivedEvent;
			androidNotificationManager.pushNotificationReceivedEvent += this.OnPushNotificationReceivedEvent;

			androidNotificationManager.appStartedByPushNotificationEvent -= this.OnAppStartedByPushNotificationEvent;
			androidNotificationManager.appStartedByPushNotificationEvent += this.OnAppStartedByPushNotificationEvent;
		}

		private void SubscribeToLocalNotificationEvents()
		{
			// Local notification subscriptions
			androidNotificationManager.localNotificationReceivedEvent -= this.OnLocalNotificationReceivedEvent;
			androidNotificationManager.localNotificationReceivedEvent += this.OnLocalNotificationReceivedEvent;

			androidNotificationManager.appStartedByLocalNotificationEvent -= this.OnAppStartedByLocalNotificationEvent;
			androidNotificationManager.appStartedByLocalNotificationEvent += this.OnAppStartedByLocalNotificationEvent;
		}
		
		/// <summary>
		/// Check for the app icon badge plugin, set the corresponding property if it exists.
		/// </summary>
		private void InitBadgingPlugin()
		{
			// An AndroidJavaException from a missing class and a null result are both treated as
			// an absent plugin.
			try
			{
				badgingPlugin = new AndroidJavaClass(BadgingPluginClass);
			}
			catch (AndroidJavaException)
			{
				badgingPlugin = null;
			}
			if(null == badgingPlugin)
			{
				Log.instance.Error("AndroidNotificationWrapper.InitBadgingPlugin could not find plugin class={0}, aborting", BadgingPluginClass);
				return;
			}

			using (AndroidJavaClass jc = new AndroidJavaClass(UnityClassPath))
			{
				AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
				// Checked once here with the current activity. The result is not rechecked later.
				bool supported = badgingPlugin.CallStatic<bool>("isBadgingSupported", jo);
				if (false == supported)
				{
					badgingPlugin = null;
				}
			}
		}
		#endregion
		
		#region Event Handlers
		
		private void OnPushNotificationReceivedEvent(JSONDictionary data)
		{
			if(null == data)
			{
				Log.instance.Error("AndroidNotificationWrapper.OnPushNotificationReceivedEvent called with invalid data parameter, ignoring");
				return;
			}
			
			CasinoPushNotification notif = new CasinoPushNotification();
			CasinoNotificationWrappers.InitWithAndroidRemoteNotification(notif, data);			
			
			// send onward
			CasinoNotificationManager.instance.HandleRemoteNotificationReceived(notif);
		}
		
		private void OnLocalNotificationReceivedEvent(JSONDictionary data)
		{
			if(null == data)
			{
				Log.instance.Error("AndroidNotificationWrapper.OnLocalNotificationReceivedEvent called with invalid data parameter, ignoring");
				return;
			}

			CasinoLocalNotification notif = new CasinoLocalNotification();
			CasinoNotificationWrappers.InitWithAndroidLocalNotification(notif, data);
			
			// send onward
			CasinoNotificationManager.instance.HandleLocalNotificationReceived(notif);
		}
		
		public override string GetDeviceToken()
		{
			// Null and empty both come back as string.Empty, so callers never receive null.
			if(false == string.IsNullOrEmpty(registrationId))
			{
				return registrationId;
			}
			
			return string.Empty; 
		}
		
		public override void RegisterForRemoteNotifications(CasinoNotificationWrappers.CasinoPushNotificationType notificationTypes)
		{
			// Some sub-platforms (Amazon ADM) have no sender id
			if(false == androidNotificationManager.RequiresSenderIdForRegistration())
			{
				// ADM registers on every call. The stored-token freshness check below applies only
				// to GCM.
				androidNotificationManager.Register();
				return;
			}
			
			ILocalStorage userLocalStorage = LocalStorage.instance;
			if (userLocalStorage.HasKeyForUser("PushNotificationDeviceTokenKey"))
			{
				// The stored token is loaded before the sender id check, so GetDeviceToken can
				// return it even when registration is skipped.
				registrationId = userLocalStorage.GetStringForUser("PushNotificationDeviceTokenKey");
			}
			
			string senderId = CasinoApp.instance.levers.Get<string>(senderIdLeverKey, string.Empty);
			if (string.IsNullOrEmpty(senderId))
			{
				Log.instance.Warning("[AndroidNotificationWrapper] Sender Id not found. Not registering for remote notifications.");
				return;
			}
			
			// NaN marks a missing stored version. NaN never equals a real version, so the
			// freshness test below fails and registration proceeds.
			float tokenAppVersion = float.NaN;
			// The version is read device-wide with HasKey and GetFloat, while the token and
			// registration time are stored per user.
			if (userLocalStorage.HasKey(DeviceTokenAppVersion))
			{
				tokenAppVersion = userLocalStorage.GetFloat(DeviceTokenAppVersion);
			}
			
			// Zero when the lever is unset, which disables the skip and forces registration on
			// every call.
			long tokenExpiryTime = CasinoApp.instance.levers.Get<long>(DeviceTokenExpiryKey, 0L);
			long tokenRegistrationTime = 0;
			if (userLocalStorage.HasKeyForUser(DeviceTokenRegistrationTimeKey))
			{
				tokenRegistrationTime = userLocalStorage.GetLongForUser(DeviceTokenRegistrationTimeKey);
			}
			// Milliseconds since the stored registration. With no stored time this equals the full
			// Unix time, but the tokenRegistrationTime > 0 test below excludes that case.
			long elapsedTime = DateTime.Now.ToUnixTimeInMilliseconds() - tokenRegistrationTime;
			
			Log.instance.Channel("CasinoNotificationManager", "tokenAppVersion={0}, tokenExpiryTime={1}, tokenRegistrationTime={2}, elapsedTime={3}",
				tokenAppVersion, tokenExpiryTime, tokenRegistrationTime, elapsedTime);

			// Example: an expiry of 86400000 and a registration 3600000 ms ago, with a matching
			// app version, gives elapsedTime 3600000 < 86400000, so registration is skipped. After
			// an app update the stored version differs, and registration runs again.
			if (float.IsNaN(tokenAppVersion) == false
				&& DeviceInfo.currentDevice.appVersion == tokenAppVersion
				&& tokenExpiryTime > 0
				&& tokenRegistrationTime > 0
				&& elapsedTime < tokenExpiryTime)
			{
				Log.instance.Channel("CasinoNotificationManager", "Token still valid, skipping registration:\n");
				return;
			}
			
			Log.instance.Channel("CasinoNotificationManager", "Registering for remote notifications with senderid=" + senderId);
			androidNotificationManager.Register(senderId);
		}
		
		
		private void OnRegistrationFailedEvent(string error)
		{
			Log.instance.Warning("[AndroidNotificationWrapper] OnRegistrationFailedEvent() request failed with error={0}", error);
		}
		
		private void OnRegistrationSucceededEvent(string registrationId)
		{
			if(string.IsNullOrEmpty(registrationId))
			{
				Log.instance.Error("AndroidNotificationWrapper.OnRegistrationSucceededEvent called with invalid registrationId parameter, aborting");
				return;
			}

			Log.instance.Channel("CasinoNotificationManager", "OnRegistrationSucceededEvent() request request succeeded with registrationId={0}", registrationId);
			
			// Stored before the event fires, so handlers that call GetDeviceToken see the new
			// value.
			this.registrationId = registrationId;
			
			ILocalStorage userLocalStorage = LocalStorage.instance;
			userLocalStorage.SetStringForUser("PushNotificationDeviceTokenKey", registrationId);
			// These three stored values are what RegisterForRemoteNotifications checks to decide
			// whether a later call can skip registration.
			userLocalStorage.SetFloat(DeviceTokenAppVersion, DeviceInfo.currentDevice.appVersion);
			userLocalStorage.SetLongForUser(DeviceTokenRegistrationTimeKey, DateTime.Now.ToUnixTimeInMilliseconds());
			
			if (null != deviceTokenRegistration)
			{
				deviceTokenRegistration();
			}
		}
		
		
		public override void CheckForNotificationsOnStartup()
		{
			androidNotificationManager.CheckForNotifications();
		}
		
		public override void CancelAllScheduledLocalNotifications()
		{
		}
		
		public override void CancelScheduledLocalNotification(int id)
		{			
			androidNotificationManager.CancelNotification(id);
		}
		
		
		public void OnAppStartedByPushNotificationEvent(JSONDictionary data)
		{
			// The notification built from data goes to the clicked handler rather than the
			// received one, which separates an app launch from a notification arriving while the
			// app runs.
			CasinoPushNotification notif = new CasinoPushNotification();
			
			// send onward
			CasinoNotificationManager.instance.HandleRemoteNotificationClicked(CasinoNotificationWrappers.InitWithAndroidRemoteNotification(notif, data));
		}
		
		public void OnAppStartedByLocalNotificationEvent(JSONDictionary data)
		{
			CasinoLocalNotification notif = new CasinoLocalNotification();
			
			// send onward
			CasinoNotificationManager.instance.HandleLocalNotificationClicked(CasinoNotificationWrappers.InitWithAndroidLocalNotification(notif, data));
		}
		
		/// <summary>
		/// Not used on Android, returns an empty list
		/// </summary>
		public override List<CasinoLocalNotification> RetrieveLocalNotifications()
		{
			Log.instance.Warning("[AndroidNotificationWrapper] RetrieveLocalNotifications(). Android uses the AndroidNotificationManager.localNotificationReceivedEvent instead");
			// Returns a new empty list on each call.
			return new List<CasinoLocalNotification>();
		}
		
		/// <summary>
		/// Not used on Android, returns an empty list
		/// </summary>
		public override List<CasinoPushNotification> RetrievePushNotifications()
		{
			Log.instance.Warning("[AndroidNotificationWrapper] RetrievePushNotifications(). Android uses the AndroidNotificationManager.pushNotificationReceivedEvent instead");
			return new List<CasinoPushNotification>();
		}
		
		/// <summary>
		/// Schedule a local notification to be fired in the future
		/// </summary>
		/// <param name='notif'>
		/// The notification to schedule
		/// </param>
		public override void ScheduleLocalNotification(CasinoLocalNotification notif)
		{
			if(null == notif)
			{
				Log.instance.Error("AndroidNotificationWrapper.ScheduleLocalNotification called with invalid notif parameter, aborting");
				return;
			}

			// fireDate is passed as Unix milliseconds. A null or empty title or body makes the
			// manager log an error and skip scheduling.
			androidNotificationManager.ScheduleNotification(notif.id, notif.fireDate.ToUnixTimeInMilliseconds(), notif.alertTitle, notif.alertBody);
		}
		
		public override void SetAppBadgeNumber(int badgeNumber)
		{
			if(null == badgingPlugin)
			{
				return;
			}
			
			using (AndroidJavaClass jc = new AndroidJavaClass(UnityClassPath))
			{
				AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
				
				// Zero or negative counts clear the badge instead of setting it. For example, 3
				// sets a badge of 3, and 0 calls clearAppIconBadges.
				if (0 < badgeNumber)
				{
					badgingPlugin.CallStatic("setBadgeCount", jo, badgeNumber);
				}
				else
				{
					badgingPlugin.CallStatic("clearAppIconBadges", jo);
				}
			}
		}
		
		public override DeviceNotificationSettings GetDeviceNotificationSettings()
		{
			// Always null on Android, so callers must handle a null result.
			return null;
		}        
		#endregion
	}
}
