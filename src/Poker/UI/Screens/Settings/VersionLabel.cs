/*
 * Sets a label to the localized text for its key, filled with the app version to two decimals and
 * the unique device ID, or empties the label when no device information exists.
 */
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Poker.UI.Screens.Settings
{
[RequireComponent(typeof(UILabel))]
public class VersionLabel : Wellezo.Casino.Unity.Behavior
{
    public string key = null;
    public UILabel label;

    public void Awake()
    {
        AssertTrue(label != null, "this.label was null", "Settings");
        AssertTrue(!string.IsNullOrEmpty(key), "this.key was null or empty", "Settings");

        // Either branch below overwrites this plain localized text.
        label.text = key.ZLocalize();

        if(DeviceInfo.currentDevice != null)
        {
            // The invariant culture keeps a dot as the decimal separator in every locale; for
            // example, 3.5 becomes "3.50".
            string currentAppVersion = DeviceInfo.currentDevice.appVersion.ToString("F2"
            ,System.Globalization.CultureInfo.InvariantCulture
            );

            label.text = key.ZLocalize(currentAppVersion, DeviceInfo.currentDevice.uniqueDeviceId);
        }
        else
        {
            label.text = string.Empty;
        }
    }

}
}
