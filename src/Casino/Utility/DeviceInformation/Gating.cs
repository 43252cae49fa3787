/*
 * Reads gating settings from a server response into static properties and, when asked, shows a
 * persistent update popup. ParseGatingData clears both flags and reads the block under
 * hardGateData. It requires an upgrade URL before anything else. If all four hard-gate keys are
 * present it sets the hard-gate flag and popup texts; otherwise it falls back to the soft-gate
 * flag. ActivateHardGate hooks a one-shot handler onto the screen manager's load event, which
 * builds the popup from the stored texts and opens the upgrade URL on click.
 */
namespace Wellezo.Casino.Utility.DeviceInformation {
  using Wellezo.Casino.Network;
  using Wellezo.Casino.Tracking.ZTrack;
  using Wellezo.Casino.Unity.Config;
  using Wellezo.Casino.Unity.UI;
  using Wellezo.Casino.Unity.UI.Popups;
  using Wellezo.Casino.Utility;
  using UnityEngine;

  public static class Gating {
    public static bool isClientHardgated { get; private set; }
    public static bool isClientSoftgated { get; private set; }
    public static string mobileUpgradeUrl { get; private set; }
    public static string hardgatingTextTitle { get; private set; }
    public static string hardgatingTextBody { get; private set; }
    public static string hardgatingTextButton { get; private set; }

    private const string ChannelName = "Gating";
    private const string HardgateTitleKey = "title";
    private const string HardgateBodyKey = "body";
    private const string HardgateButtonKey = "buttonLabel";
    private const string MobileUpgradeURLKey = "upgradeURL";
    private const string HardGateKey = "hardGateData";
    private const string HardgateFlagKey = "clientIsHardgated";
    private const string IsClientSoftGatedKey = "isClientSoftgated";

    public static void ParseGatingData(AjaxResponse response)
    {
        // Only the two flags are reset here; mobileUpgradeUrl and the three hard-gate texts keep
        // values from an earlier call until they are overwritten.
        isClientSoftgated = false;
        isClientHardgated = false;
        CheckableDictionary gatingData = response.responseData.GetDictionaryCheckable<CheckableDictionary>(HardGateKey);
        Singleton<Log>.instance.Channel(ChannelName, "msg=\"Attempting to pull gating data from payload. payload={0}\"", gatingData);

        if (gatingData == null)
        {
            Singleton<Log>.instance.Channel(ChannelName, "msg=\"Gating data was null. Going to set the client as neither softgated nor hardgated.\"");
            return;
        }

        // Without an upgrade URL the method returns with both flags false, even when hard- or
        // soft-gate keys are present.
        if (!gatingData.Contains(MobileUpgradeURLKey))
        {
            Singleton<Log>.instance.Channel(ChannelName, "msg=\"Gating data did not contain mobile upgrade url. Going to set the client as neither softgated nor hardgated.\"");
            return;
        }
        mobileUpgradeUrl = gatingData.GetStringStrict(MobileUpgradeURLKey);

        // Hard-gating wins: when all four hard-gate keys exist the soft-gate key is never read, so
        // clientIsHardgated false plus isClientSoftgated true plus title, body and buttonLabel
        // leaves both flags false.
        if (DoesContainValidDataForHardgating(gatingData))
        {
            SetFieldsForHardgating(gatingData);
        }
        else if (DoesContainValidDataForSoftgating(gatingData))
        {
            isClientSoftgated = gatingData.GetBoolStrict(IsClientSoftGatedKey);
        }
    }

    /// <summary>
    /// True only when the flag, body, title and button label keys are all present; their values are
    /// not checked here but read afterwards by the strict getters.
    /// </summary>
    private static bool DoesContainValidDataForHardgating(CheckableDictionary gatingData)
    {
        if (!gatingData.Contains(HardgateFlagKey) || !gatingData.Contains(HardgateBodyKey) ||
            !gatingData.Contains(HardgateTitleKey) || !gatingData.Contains(HardgateButtonKey))
        {
            return false;
        }
        return true;
    }

    private static void SetFieldsForHardgating(CheckableDictionary gatingData)
    {
        isClientHardgated = gatingData.GetBoolStrict(HardgateFlagKey);
        hardgatingTextTitle = gatingData.GetStringStrict(HardgateTitleKey);
        hardgatingTextBody = gatingData.GetStringStrict(HardgateBodyKey);
        hardgatingTextButton = gatingData.GetStringStrict(HardgateButtonKey);
    }

    private static bool DoesContainValidDataForSoftgating(CheckableDictionary gatingData)
    {
      return gatingData.Contains(IsClientSoftGatedKey);
    }

    public static void ActivateHardGate()
    {
      // Removing before adding keeps at most one subscription of this handler however many times
      // ActivateHardGate is called.
      Unity.BehaviorSingleton<ScreenManager>.instance.onScreenLoaded -= CreateHardGatePopup;
      Unity.BehaviorSingleton<ScreenManager>.instance.onScreenLoaded += CreateHardGatePopup;
    }

    /// <summary>
    /// Sends a player, settings, softgating report with the caller's phylum and genus, using the
    /// current app version as milestone.
    /// </summary>
    public static void SendSettingsGatingFlowZTrackStat(string phylum, string genus)
    {
      var report = new ZTrackReport();
      report.Counter(ZTrackConst.Counter.player)
            .Kingdom(ZTrackConst.Kingdom.settings)
            .Phylum(phylum)
            .Class(ZTrackConst.Class.softgating)
            .Genus(genus)
            .Milestone(DeviceInfo.currentDevice.appVersion)
            .Report();
    }

    private static void CreateHardGatePopup(string screenName, bool loadSuccess)
    {
      // Unsubscribes first so the popup is attempted on the next screen load only; if the pre-auth
      // config is not cached, nothing is shown and the handler is not re-attached.
      Unity.BehaviorSingleton<ScreenManager>.instance.onScreenLoaded -= CreateHardGatePopup;
      var preAuthConfig = CasinoApp.instance.features.GetCached<PreAuthAppConfig>();
      if (preAuthConfig == null)
      {
          return;
      }

      Singleton<PopupFactory>.instance.CreateOneButtonPersistentPopup(hardgatingTextTitle, hardgatingTextBody, hardgatingTextButton, (GameObject popupObj) => {
              OneButtonPersistentPopup pop = popupObj.GetComponent<OneButtonPersistentPopup>();
              pop.buttonClicked += () => {
                  // mobileUpgradeUrl is read at click time, so a later ParseGatingData call
                  // changes where the button sends the player.
                  OnHardgateUpgradeClicked(mobileUpgradeUrl);
              };
          });
    }

    private static void OnHardgateUpgradeClicked(string upgradeURL) {
        Singleton<ZTrackPhpWrapper>.instance.AppendCounter("flow", null, "popup_dialog", "app_entry", "new_update", null, "click", null);
        Application.OpenURL(upgradeURL);
    }
  }
}
