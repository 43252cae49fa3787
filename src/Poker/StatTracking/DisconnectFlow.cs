using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Poker.StatTracking
{
  /// <summary>
  /// Two-step tracking of ungraceful closes: StoreDisconnect sends an "initial" record and sets a
  /// per-user flag, and SetupDisconnectFlow on a later start sends a "view" record and clears the
  /// stored state.
  /// </summary>
  public static class DisconnectFlow
  {
    // NOTE: When the disconnect status is set to 1,
    // we're in the midst of an app close/result/open cycle,
    // and we don't know if we're going to resume in the same
    // state that we left.
    public const string NetworkDisconnectReasonKey = "network_disconnect_reason";
    public const string NetworkDisconnectTimestampKey = "network_disconnect_timestamp";

    private const string NetworkDisconnectKey = "network_disconnect";
    private const string NetworkDisconnectTypeKey = "network_disconnect_type";   

    // Manage a flow that we can track for "network failure" events
    // that indicate when a player closes the poker app
    public static void SetupDisconnectFlow()
    {
      ILocalStorage storage = LocalStorage.instance;
      if(storage == null)
      {
        return;
      }

      // An ungraceful disconnect occurred, report it.
      if (storage.GetBoolForUser(DisconnectFlow.NetworkDisconnectKey, false))
      {
        string disconnectType = storage.GetStringForUser(DisconnectFlow.NetworkDisconnectTypeKey, "none");
        string disconnectReason = storage.GetStringForUser(DisconnectFlow.NetworkDisconnectReasonKey, "other");
        // A missing timestamp reads as 0, which becomes the epoch start itself; a stored 86400
        // becomes one day after it.
        long disconnectedAt = storage.GetLongForUser(DisconnectFlow.NetworkDisconnectTimestampKey, 0);

        System.DateTime epochStart = CasinoUtility.UnixEpochStartDate();
        System.DateTime atTimestamp = epochStart.AddSeconds(disconnectedAt);

        Singleton<ZTrackPhpWrapper>.instance.AppendCounter(
          "flow",
          null,
          "network",
          "disconnect",
          null,
          disconnectType,
          "view",
          disconnectReason,
          atTimestamp
        );

        // Reset for the next disconnect
        storage.SetBoolForUser(DisconnectFlow.NetworkDisconnectKey, false);
        // Deleting type and reason makes the next report fall back to "none" and "other" unless
        // they are written again.
        storage.DeleteKeyForUser(DisconnectFlow.NetworkDisconnectTypeKey);
        storage.DeleteKeyForUser(DisconnectFlow.NetworkDisconnectReasonKey);

        // Clean up the time key after we are done with it
        storage.DeleteKeyForUser(NetworkDisconnectTimestampKey);
        storage.Save();
      }
    }

    // Note that an ungraceful app closure occurred
    public static void StoreDisconnect()
    {
      ILocalStorage storage = LocalStorage.instance;
      if (storage != null)
      {
        string connectionType = DeviceInfo.currentDevice.GetConnectionType();
        string disconnectReason = storage.GetStringForUser(NetworkDisconnectReasonKey, "other");

        // Sent at the moment of the close; the matching "view" record follows on the next
        // SetupDisconnectFlow.
        Singleton<ZTrackPhpWrapper>.instance.AppendCounter(
          "flow",
          null,
          "network",
          "disconnect",
          null,
          connectionType,
          "initial",
          disconnectReason
        );

        // Persisted at once so the flag survives the app being killed.
        storage.SetBoolForUser(NetworkDisconnectKey, true);
        storage.SetStringForUser(NetworkDisconnectTypeKey, connectionType);
        storage.Save();
      }
    }
  }
}
