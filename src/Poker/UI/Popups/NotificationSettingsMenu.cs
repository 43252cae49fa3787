/*
 * Settings menu whose toggles mirror the six notification opt-in settings of the
 * NotificationSettings feature. Each time the menu is enabled it requests the feature, and once
 * the feature has loaded it copies every stored setting into its toggle. Each toggle's change
 * handler writes that toggle's value back through the cached feature. While the menu is enabled,
 * an app pause makes the cached feature run its own UpdateSettings.
 */
namespace Wellezo.Poker.UI.Popups
{
	using UnityEngine;
	using Wellezo.Casino;
	using Wellezo.Casino.Unity;
	using Wellezo.Casino.Utility;
	using Wellezo.Poker.Notifications;

	public class NotificationSettingsMenu : Behavior
	{
		[SerializeField] [RequireField]
		private UIToggle dailyBonusToggle;

		[SerializeField] [RequireField]
		private UIToggle freeChipsToggle;

		[SerializeField] [RequireField]
		private UIToggle buddyActivityToggle;

		[SerializeField] [RequireField]
		private UIToggle leaguesToggle;

		[SerializeField] [RequireField]
		private UIToggle persistentChatToggle;

		[SerializeField] [RequireField]
		private UIToggle leaguesV2Toggle;

		/// <summary>
		/// Replaced on every enable; OnDestroy cancels only the handle from the latest enable.
		/// </summary>
		private ICancelable settingsFeatureRequest = EmptyCancelable.Instance;

		private void OnDestroy()
		{
			settingsFeatureRequest.Cancel();
		}

		private void OnEnable()
		{
			settingsFeatureRequest = CasinoApp.instance.features.Request<NotificationSettings>(OnNotificationSettingsFeatureInitialized);
			// Paired with the removal in OnDisable, so the pause handler is attached only while
			// the menu is enabled.
			Bootstrap.instance.AppPaused += UpdateSettings;
		}

		private void OnDisable()
		{
			Bootstrap.instance.AppPaused -= UpdateSettings;
		}

		public void UpdateSettings()
		{
			// Does nothing if the feature is not in the cache yet.
			NotificationSettings notificationSettings = PokerApp.instance.features.GetCached<NotificationSettings>("NotificationSettings");
			if (notificationSettings != null)
			{
				notificationSettings.UpdateSettings();
			}
		}

		/// <summary>
		/// Each handler maps its toggle to one opt-in type; the daily bonus toggle drives
		/// LocalNotification and buddy activity drives SocialNotification.
		/// </summary>
		public void OnDailyBonusToggleChanged()
		{
			ToggleNotificationSetting(NotificationOptInType.LocalNotification, dailyBonusToggle);
		}

		public void OnFreeChipsToggleChanged()
		{
			ToggleNotificationSetting(NotificationOptInType.FreeChipsNotification, freeChipsToggle);
		}

		public void OnBuddyActivityToggleChanged()
		{
			ToggleNotificationSetting(NotificationOptInType.SocialNotification, buddyActivityToggle);
		}

		public void OnLeaguesToggleChanged()
		{
			ToggleNotificationSetting(NotificationOptInType.LeaguesNotification, leaguesToggle);
		}

		public void OnPersistentChatToggleChanged()
		{
			ToggleNotificationSetting(NotificationOptInType.PersistentChatNotification, persistentChatToggle);
		}

		public void OnLeaguesV2ToggleChanged()
		{
			ToggleNotificationSetting( NotificationOptInType.LeaguesV2Notification, leaguesV2Toggle );
		}

		private void ToggleNotificationSetting(NotificationOptInType notificationType, UIToggle uiToggle)
		{
			// Writes the toggle's value as it is at call time, so the handler has to run after the
			// toggle has changed.
			NotificationSettings notificationSettings = PokerApp.instance.features.GetCached<NotificationSettings>("NotificationSettings");

			// Silently skip when the feature is not loaded
			if (notificationSettings == null)
			{
				return;
			}
			if (uiToggle == null)
			{
				Singleton<Log>.instance.Error("No notification toggle provided for notificationType={0}", notificationType);
				return;
			}

			notificationSettings.SetNotificationSetting(notificationType, uiToggle.value);
		}

		/// <summary>
		/// Pushes the stored settings into the toggles, so the menu shows saved state each time it
		/// is enabled and the feature loads.
		/// </summary>
		private void OnNotificationSettingsFeatureInitialized(NotificationSettings notificationSettings)
		{
			dailyBonusToggle.value			= notificationSettings.GetNotificationSetting(NotificationOptInType.LocalNotification);
			freeChipsToggle.value			= notificationSettings.GetNotificationSetting(NotificationOptInType.FreeChipsNotification);
			buddyActivityToggle.value		= notificationSettings.GetNotificationSetting(NotificationOptInType.SocialNotification);
			leaguesToggle.value				= notificationSettings.GetNotificationSetting(NotificationOptInType.LeaguesNotification);
			persistentChatToggle.value		= notificationSettings.GetNotificationSetting(NotificationOptInType.PersistentChatNotification);
			leaguesV2Toggle.value			= notificationSettings.GetNotificationSetting(NotificationOptInType.LeaguesV2Notification);
		}
	}
}
