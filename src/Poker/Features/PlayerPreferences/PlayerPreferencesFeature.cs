using System;
using System.Collections.Generic;

using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Config;
using Wellezo.Casino.Network;
using Wellezo.Poker.Unity;
using Wellezo.Poker.Auth;

namespace Wellezo.Poker.Features.PlayerPreferences
{
	/// <summary>
	///   Player Preferences feature.
	/// </summary>
	[CasinoFeature(PlayerPreferencesFeature.Name)]
	public class PlayerPreferencesFeature : Feature
	{
		public new const string Name = "PlayerPreferencesFeature";
		public const string FeatureKey = Name;
		public const string SyncPlayerPreferencesLever = "feature.UnifiedClient.SyncPlayerPreferences";

		private const bool SyncPlayerPreferencesDefaultValue = false;

		private const string ResponseErrorKey = "error";

		// Map of player preferences.
		private Dictionary<string, bool> settings = new Dictionary<string, bool>();

		/// <summary>
		/// These short codes are both the server keys and, with a prefix, the local storage keys.
		/// Renaming one orphans values already stored.
		/// </summary>
		public const string OptionVibrate = "v";
		public const string OptionSoundFX = "sfx";
		public const string OptionMusic = "m";
		public const string OptionChatBubble = "c";

		public const string OptionHandStrengthMeter = "hsm";
		public const string OptionTableQuickChat = "tqc";

		public const string GetPlayerPreferencesKey = "prefs";

		private Dictionary<string, bool> lastUpdateValues;
		
		public PlayerPreferencesFeature()
		{
		}

		protected override void Dispose( bool disposing )
		{
			// Unsubscribe so a lever load after disposal does not reach this feature.
			Singleton<PokerRouter>.instance.leversLoaded -= OnLeversLoaded;

			base.Dispose( disposing );
		}

		/// <summary>
		///   Initialize the feature.
		/// </summary>
		protected override void Init()
		{
			// Settings must be loaded before the snapshot below, or ShouldUpdateSettings would
			// look up keys the snapshot lacks.
			LoadSettingsFromLocalStorage();
			RegisterEvents();

			// Stores current settings as 'last known good state' for efficient syncing.
			lastUpdateValues = new Dictionary <string, bool>( settings );
			FinishInitialization( true );
		}

		protected void RegisterEvents()
		{
			// Removing first keeps repeated calls from subscribing twice; removing an absent
			// handler does nothing.
			Singleton<PokerRouter>.instance.leversLoaded -= OnLeversLoaded;
			Singleton<PokerRouter>.instance.leversLoaded += OnLeversLoaded;
		}

		/// <summary>
		///   Callback for Levers loaded. Fetches the player settings from backend if lever is enabled.
		/// </summary>
		private void OnLeversLoaded()
		{
			// Runs after levers arrive, so server values can later overwrite what was loaded
			// locally.
			bool synchronizePreferences = CasinoApp.instance.levers.Get<bool>( SyncPlayerPreferencesLever, SyncPlayerPreferencesDefaultValue );

			if( synchronizePreferences )
			{
				GetPlayerPreferencesFromServer();
			}
		}

		/// <summary>
		///   Load the player preferences from device-local storage.
		/// </summary>
		private void LoadSettingsFromLocalStorage()
		{
			if( !LocalStorage.IsInstanceValid() )
			{
				Singleton<Casino.Log>.instance.Error( "PlayerPreferences.LoadSettingsFromLocalStorage: invalid local storage instance!" );
				// Defaults are applied in memory only, since local storage cannot be written.
				settings[OptionVibrate] = true;
				settings[OptionSoundFX] = true;
				DarkTonic.MasterAudio.MasterAudio.wellezo_sfxEnabled = true;
				settings[OptionMusic] = true;
				DarkTonic.MasterAudio.MasterAudio.wellezo_musicEnabled = true;
				settings[OptionChatBubble] = true;
				settings[OptionHandStrengthMeter] = true;
				settings[OptionTableQuickChat] = true;
				return;
			}

			ILocalStorage localStorage = LocalStorage.instance;

			bool value = false;

			// A missing key defaults to on, the same as CreateDefaultSettings and the server
			// fallback.
			value = localStorage.GetBool( GetStorageKeyForResponseKey( OptionVibrate ), true );
			SetVibrateSetting( value );

			value = localStorage.GetBool( GetStorageKeyForResponseKey( OptionSoundFX ), true );
			SetSoundFxSetting( value );

			value = localStorage.GetBool( GetStorageKeyForResponseKey( OptionMusic ), true );
			SetMusicSetting( value );

			value = localStorage.GetBool( GetStorageKeyForResponseKey( OptionChatBubble ), true );
			SetChatBubbleSetting( value );

			value = localStorage.GetBool( GetStorageKeyForResponseKey( OptionHandStrengthMeter ), true );
			SetHandStrengthMeterSetting( value );

			value = localStorage.GetBool( GetStorageKeyForResponseKey( OptionTableQuickChat ), true );
			SetTableQuickChatSetting( value );
		}

		public void CreateDefaultSettings()
		{
			SetVibrateSetting( true );
			SetSoundFxSetting( true );
			SetMusicSetting( true );
			SetChatBubbleSetting( true );
			SetHandStrengthMeterSetting( true );
			SetTableQuickChatSetting( true );
		}

		/// <summary>
		///   Update the current player preferences to the backend.
		/// </summary>
		public void UpdateSettings()
		{
			bool synchronizePreferences = CasinoApp.instance.levers.Get<bool>( SyncPlayerPreferencesLever, SyncPlayerPreferencesDefaultValue );

			// Only send updates to server when lever is set.
			if( synchronizePreferences && ShouldUpdateSettings() )
			{
				SetPlayerPreferencesRequest request = new SetPlayerPreferencesRequest( settings );
				request.Send( ValidatePlayerPreferencesUpdateResponse, HandlePlayerPreferencesUpdateSuccess, null );
			}
		}

		/// <summary>
		///   Validate the update response from server.
		/// </summary>
		/// <returns><c>true</c>, if the update response is valid, <c>false</c> otherwise.</returns>
		/// <param name="response">AjaxResponse.</param>
		private bool ValidatePlayerPreferencesUpdateResponse( AjaxResponse response )
		{
			return AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty( response );
		}

		/// <summary>
		///   Successfully updated local player settings to server.
		/// </summary>
		/// <param name="response">AjaxResponse.</param>
		private void HandlePlayerPreferencesUpdateSuccess( AjaxResponse response )
		{
			// The snapshot refreshes only on success, so a failed send is retried on the next
			// UpdateSettings.
			lastUpdateValues = new Dictionary<string, bool>( settings );
		}

		/// <summary>
		///   Returns true if there is a change in local player settings.
		/// </summary>
		/// <returns><c>true</c>, if there any change in local player settings, <c>false</c> otherwise.</returns>
		private bool ShouldUpdateSettings()
		{
			// Checks for any change in local settings.
			Dictionary<string, bool>.KeyCollection keys = settings.Keys;
			foreach( string key in keys )
			{
				// Every key in settings must exist in lastUpdateValues, or this lookup throws
				// KeyNotFoundException.
				if( lastUpdateValues[key] != settings[key] )
				{
					return true;
				}
			}

			return false;
		}

		public void SetVibrateSetting( bool isOn )
		{
			// Each setter writes through to local storage immediately.
			settings[OptionVibrate] = isOn;
			(LocalStorage.instance).SetBool( GetStorageKeyForResponseKey( OptionVibrate ), settings[OptionVibrate] );
		}

		public void SetSoundFxSetting( bool isOn )
		{
			settings[OptionSoundFX] = isOn;
			// Sync with MasterAudio's SFX flag.
			DarkTonic.MasterAudio.MasterAudio.wellezo_sfxEnabled = isOn;
			(LocalStorage.instance).SetBool( GetStorageKeyForResponseKey( OptionSoundFX ), settings[OptionSoundFX] );
		}

		public void SetMusicSetting( bool isOn )
		{
			settings[OptionMusic] = isOn;
			// Sync with MasterAudio's music flag.
			DarkTonic.MasterAudio.MasterAudio.wellezo_musicEnabled = isOn;
			(LocalStorage.instance).SetBool( GetStorageKeyForResponseKey( OptionMusic ), settings[OptionMusic] );
		}

		public void SetChatBubbleSetting( bool isOn )
		{
			settings[OptionChatBubble] = isOn;
			(LocalStorage.instance).SetBool( GetStorageKeyForResponseKey( OptionChatBubble ), settings[OptionChatBubble] );
		}

		public void SetHandStrengthMeterSetting( bool isOn )
		{
			settings[OptionHandStrengthMeter] = isOn;
			(LocalStorage.instance).SetBool( GetStorageKeyForResponseKey( OptionHandStrengthMeter ), settings[OptionHandStrengthMeter] );
		}

		public void SetTableQuickChatSetting( bool isOn )
		{
			settings[OptionTableQuickChat] = isOn;
			(LocalStorage.instance).SetBool( GetStorageKeyForResponseKey( OptionTableQuickChat ), settings[OptionTableQuickChat] );
		}

		public bool GetVibrateSetting()
		{
			// The getters throw KeyNotFoundException if called before Init fills settings.
			return settings[OptionVibrate];
		}

		public bool GetSoundFxSetting()
		{
			return settings[OptionSoundFX];
		}

		public bool GetMusicSetting()
		{
			return settings[OptionMusic];
		}

		public bool GetChatBubbleSetting()
		{
			return settings[OptionChatBubble];
		}

		public bool GetHandStrengthMeterSetting()
		{
			return settings[OptionHandStrengthMeter];
		}

		public bool GetTableQuickChatSetting()
		{
			return settings[OptionTableQuickChat];
		}

		/// <summary>
		///   Fetches the player settings from backend.
		/// </summary>
		private void GetPlayerPreferencesFromServer()
		{
			GetPlayerPreferencesRequest request = new GetPlayerPreferencesRequest();
			request.Send( ValidatePlayerPreferencesFetchResponse, HandlePlayerPreferencesFetchSuccess, null );
		}

		/// <summary>
		///   Validate the fetch response from server.
		/// </summary>
		/// <returns><c>true</c>, if the fetch response is valid, <c>false</c> otherwise.</returns>
		/// <param name="response">AjaxResponse.</param>
		private bool ValidatePlayerPreferencesFetchResponse( AjaxResponse response )
		{
			if( !AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty( response ) )
			{
				// Failure to fetch player prefs from backend is non-fatal since local settings are available
				Singleton<Casino.Log>.instance.Warning( "PlayerPreferencesFeature unable to fetch player preference data from backend." );
				return false;
			}

			// A successful response without "prefs" is rejected. The logged error code is 0 when
			// "error" is absent.
			if( !response.responseData.Contains( GetPlayerPreferencesKey ) )
			{
				Singleton<Casino.Log>.instance.Error( "Unable to get the player preferences from backend. code={0}, message={1}, responseCode={2}.",
					response.code, response.message, response.responseData.GetInt( ResponseErrorKey, 0 ) );
				return false;
			}

			return true;
		}

		/// <summary>
		///   Successfully fetched player preferences from server.
		/// </summary>
		/// <param name="response">AjaxResponse.</param>
		private void HandlePlayerPreferencesFetchSuccess( AjaxResponse response )
		{
			// Server values win over local ones and are persisted locally through the setters.
			// Missing options default to on.
			CheckableDictionary prefs = response.responseData.GetDictionaryCheckable<CheckableDictionary>(GetPlayerPreferencesKey);

			bool value = false;

			value = prefs.GetBool( OptionVibrate, true );
			SetVibrateSetting( value );

			value = prefs.GetBool( OptionSoundFX, true );
			SetSoundFxSetting( value );

			value = prefs.GetBool( OptionMusic, true );
			SetMusicSetting( value );

			value = prefs.GetBool( OptionChatBubble, true );
			SetChatBubbleSetting( value );

			value = prefs.GetBool( OptionHandStrengthMeter, true );
			SetHandStrengthMeterSetting( value );

			value = prefs.GetBool( OptionTableQuickChat, true );
			SetTableQuickChatSetting( value );

			// The snapshot is taken after applying, so the server's own values are not sent back.
			lastUpdateValues = new Dictionary<string, bool>( settings );
		}

		private string GetStorageKeyForResponseKey( string responseKey )
		{
			// Example: "sfx" becomes "PlayerPreferencesFeature_sfx".
			return string.Format( "PlayerPreferencesFeature_{0}", responseKey );
		}
	}
}
