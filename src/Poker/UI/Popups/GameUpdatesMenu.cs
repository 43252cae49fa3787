/*
 * Shows or hides the settings update header and button from Gating's soft-gate flag when the menu
 * awakes. Pressing the button opens Gating's upgrade URL, and a view or a click stat is reported
 * for each.
 */
namespace Wellezo.Poker.UI.Popups {
  using Wellezo.Casino;
  using Wellezo.Casino.Tracking.ZTrack;
  using Wellezo.Casino.Unity;
  using Wellezo.Casino.Utility.DeviceInformation;
  using UnityEngine;

  public class GameUpdatesMenu : Behavior {
    [SerializeField, RequireField]
    private GameObject headerPanel;

    [SerializeField, RequireField]
    private GameObject updateButtonPanel;

    private void Awake() {
      // The flag is read once in Awake, so Gating.ParseGatingData must have run before this object
      // awakes for the panels to match.
      SetGameUpdatesPanelsActive(Gating.isClientSoftgated);
    }

    private void SetGameUpdatesPanelsActive(bool isSoftgatingActive)
    {
        headerPanel.SetActive(isSoftgatingActive);
        updateButtonPanel.SetActive(isSoftgatingActive);
        if (isSoftgatingActive)
        {
            Gating.SendSettingsGatingFlowZTrackStat(ZTrackConst.Phylum.update_available.ToString(), ZTrackConst.Genus.view.ToString());
        }
    }

    public void HandleUpdateButtonPress() {
      string gatingUrl = Gating.mobileUpgradeUrl;
      // A null or empty URL ends the press with a warning and sends no click stat.
      if (string.IsNullOrEmpty(gatingUrl)) {
        Singleton<Log>.instance.Warning("class=\"{0}\" msg=\"Attempted to open an empty url. Ignoring update button click.\"", GetType().FullName);
        return;
      }

      Gating.SendSettingsGatingFlowZTrackStat(ZTrackConst.Phylum.update_available.ToString(), ZTrackConst.Genus.click.ToString());
      Application.OpenURL(gatingUrl);
    }
  }
}
