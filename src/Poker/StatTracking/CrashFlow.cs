/*
 * Reports, on a later run, an exception message captured during an earlier run. SetupCrashFlow
 * acts once per process. It hooks HandleLogOutput to Unity's threaded log callback. On any
 * exception, that handler stores the message under CrashReasonKey and sets the disconnect reason
 * to "crash" for DisconnectFlow. Setup then reads any stored message and deletes it so it is
 * reported once. It gathers the device model, app version and OS version and sends a
 * flow/crash_info counter, or takes the failure path when storage or device info is missing.
 */
using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Localization;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Poker.StatTracking
{
  public static class CrashFlow
  {
    private const string CrashReasonKey = "CrashFlow_Reason";

    private static bool isInitialized = false;

    public static void SetupCrashFlow()
    {
      bool errorOccured = false;
      // Preset parameters for the tracking call
      string kingdom = "flow";
      string decimalValue = "1";
      string phylum = "crash_info";
      string milestone = Singleton<Wellezo.Casino.Localization.Manager>.instance.currentLanguage;

      string model = null;
      string osVersion = null;
      string version = null;
      string reason = null;

      // Prevent execution more than once
      if (isInitialized) return;

      // Now initialized
      isInitialized = true;

      // Removing before adding leaves exactly one subscription even if the handler was already
      // attached.
      Application.logMessageReceivedThreaded -= HandleLogOutput;
      Application.logMessageReceivedThreaded += HandleLogOutput;

      // Look for a received crash message
      if (!LocalStorage.IsInstanceValid())
      {
        // With no storage there is no message to read, so reason stays null and the code continues
        // to the failure call below.
        errorOccured = true;
      }
      else
      {
        ILocalStorage storage = LocalStorage.instance;
        string crashMessage = storage.GetString(CrashReasonKey, string.Empty);
        // No stored message means nothing to report; this returns before any tracking call, and
        // before device info is read.
        if (string.IsNullOrEmpty(crashMessage))return;

        // A message is recorded, continue
        reason = crashMessage;
        storage.DeleteKey(CrashReasonKey);
        storage.Save();
      }

      if (DeviceInfo.currentDevice == null)
      {
        errorOccured = true;
      }
      else
      {
        model = DeviceInfo.currentDevice.deviceModel;
        version = DeviceInfo.currentDevice.appVersion.ToString();
      }
      if (DeviceInfo.currentOperatingSystem == null)
      {
        errorOccured = true;
      }
      else
      {
        osVersion = DeviceInfo.currentOperatingSystem.osVersion;
      }

      if (errorOccured)
      {
        ZTrackPhpWrapper.FailedToMakeZTrackCall(kingdom, decimalValue, phylum, milestone, model, osVersion, version);
      }
      else
      {
        Singleton<ZTrackPhpWrapper>.instance.AppendCounter(kingdom, decimalValue, phylum, milestone, model, osVersion, version, reason);
      }
    }

    // Track crashes to allow for crash details to be reported to ZTrack
    private static void HandleLogOutput(string condition, string stackTrace, LogType type)
    {
      if (type == LogType.Exception)
      {
        // Unity may raise this callback from any thread that logs, not only the main thread.
        ILocalStorage storage = LocalStorage.instance;
        if(storage != null)
        {
          storage.SetString(CrashReasonKey, condition);
          storage.SetString(DisconnectFlow.NetworkDisconnectReasonKey, "crash");
          storage.Save();
        }
      }
    }
  }
}
