/*
 * Keeps a settings toggle and one stored player preference in step. Start listens for toggle
 * changes and then requests PlayerPreferencesFeature; OnPreferencesLoaded keeps the feature and
 * puts the toggle in its stored state. Each later toggle change is written through SetSetting and
 * followed by UpdateSettings. GetSetting and SetSetting both pick the feature's getter or setter
 * by matching option against six constants. OnDestroy cancels a request still pending and stops
 * listening to the toggle.
 */
using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.PlayerPreferences;

namespace Wellezo.Poker.UI {
  /// <summary>
  /// Binds a settings toggle (through its UIToggleController) to one option of
  /// PlayerPreferencesFeature, named by its short code (PlayerPreferencesFeature.Option*): the
  /// toggle shows the stored value, and each change is stored and sent on (UpdateSettings).
  /// </summary>
  [RequireComponent(typeof(UIToggleController))]
  public class PlayerPreferenceToggle : Behavior {
    /// <summary>
    /// Must equal one of the six PlayerPreferencesFeature.Option constants; any other value logs an
    /// error, shows the toggle as off and stores nothing.
    /// </summary>
    public string option;

    private UIToggleController controller;
    private PlayerPreferencesFeature preferences;
    /// <summary>
    /// Starts as the empty cancelable so OnDestroy can call Cancel even when Start never ran.
    /// </summary>
    private ICancelable preferencesRequest = EmptyCancelable.Instance;

    private void Start() {
      controller = GetComponent<UIToggleController>();
      controller.toggleValueChanged += OnToggleValueChanged;
      preferencesRequest = CasinoApp.instance.features.Request<PlayerPreferencesFeature>(OnPreferencesLoaded);
    }

    private void OnDestroy() {
      preferencesRequest.Cancel();
      // controller is only set in Start, so it is still null when the object is destroyed before
      // Start runs.
      if (controller != null) {
        controller.toggleValueChanged -= OnToggleValueChanged;
      }
    }

    private void OnPreferencesLoaded(PlayerPreferencesFeature loaded) {
      preferences = loaded;
      // Shows the stored value without reporting it back as a change.
      controller.ResetToggleState(GetSetting());
    }

    private void OnToggleValueChanged(bool isOn) {
      // A change before the preferences loaded is left to the loaded value.
      if (preferences == null) {
        return;
      }
      SetSetting(isOn);
      preferences.UpdateSettings();
    }

    private bool GetSetting() {
      switch (option) {
        case PlayerPreferencesFeature.OptionVibrate: return preferences.GetVibrateSetting();
        case PlayerPreferencesFeature.OptionSoundFX: return preferences.GetSoundFxSetting();
        case PlayerPreferencesFeature.OptionMusic: return preferences.GetMusicSetting();
        case PlayerPreferencesFeature.OptionChatBubble: return preferences.GetChatBubbleSetting();
        case PlayerPreferencesFeature.OptionHandStrengthMeter: return preferences.GetHandStrengthMeterSetting();
        case PlayerPreferencesFeature.OptionTableQuickChat: return preferences.GetTableQuickChatSetting();
      }
      // An unknown option reads as off.
      Casino.Log.instance.Error("PlayerPreferenceToggle: unknown option={0}", option);
      return false;
    }

    private void SetSetting(bool isOn) {
      switch (option) {
        case PlayerPreferencesFeature.OptionVibrate: preferences.SetVibrateSetting(isOn); break;
        case PlayerPreferencesFeature.OptionSoundFX: preferences.SetSoundFxSetting(isOn); break;
        case PlayerPreferencesFeature.OptionMusic: preferences.SetMusicSetting(isOn); break;
        case PlayerPreferencesFeature.OptionChatBubble: preferences.SetChatBubbleSetting(isOn); break;
        case PlayerPreferencesFeature.OptionHandStrengthMeter: preferences.SetHandStrengthMeterSetting(isOn); break;
        case PlayerPreferencesFeature.OptionTableQuickChat: preferences.SetTableQuickChatSetting(isOn); break;
        // Nothing is stored here, but OnToggleValueChanged still calls UpdateSettings afterwards.
        default: Casino.Log.instance.Error("PlayerPreferenceToggle: unknown option={0}", option); break;
      }
    }
  }
}
