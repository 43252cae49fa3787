/*
 * Feeds the user-acquisition Tracker with app and game events. On Start it requests the pre-auth
 * config. Once that loads, it initializes the Tracker if an anonymous user id exists, or waits for
 * UserData.AnonymousIdChanged if it does not. It forwards level-ups (filtered through a lever
 * mapping), FTUE completion and application pause/resume to the Tracker. When FacebookAppIdFeature
 * reports a different app id, the Tracker is torn down and initialized again.
 */
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Features.Ftue;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Config;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Metrics.UserAcquisition;
using Wellezo.UserAcquisition.Unity;
using Wellezo.Poker.Table.State;

namespace Wellezo.Poker.UI.Tracking {
  public class UserAcquisitionTracker : Behavior {
    public const string TrackerChannel = "UserAcquisition";

    /// <summary>
    /// Holds the app id last read from FacebookAppIdFeature, which UpdateAppId compares against. It
    /// stays empty if the feature was not cached at init.
    /// </summary>
    private string appId = string.Empty;
    /// <summary>
    /// Starts as EmptyCancelable so OnDestroy can call Cancel even if Start never stored a real
    /// request.
    /// </summary>
    private ICancelable ftueFeatureRequest = EmptyCancelable.Instance;

    private void Start() {
      Casino.Log.instance.Channel(TrackerChannel, "UserAcquisitionTracker Start");

      // Wait for the SDK to be ready before collecting data.
      CasinoApp.instance.features.Request<PreAuthAppConfig>(OnPreAuthConfigLoaded, OnPreAuthConfigFailed);

      TableState.UserLevelledUp += TrackLevelledUp;

      // The returned handle is kept so OnDestroy can cancel the FTUE feature subscription.
      this.ftueFeatureRequest = CasinoApp.instance.features.RequestAndSubscribe<FtueFeature>(this.OnFtueFeatureSuccess, this.OnFtueFeatureFailed);
    }

    private void OnDestroy() {
      TableState.UserLevelledUp -= TrackLevelledUp;
      this.ftueFeatureRequest.Cancel();
      UserData.AnonymousIdChanged -= OnAnonymousIdChanged;

      // The FTUE handler was attached to the feature object, so the cached instance is fetched to
      // detach it; nothing is done if none is cached.
      FtueFeature feature = CasinoApp.instance.features.GetCached<FtueFeature>();
      if (feature != null) {
        feature.ftueCompleted -= this.OnFtueCompleted;
      }
    }

    private void OnFtueFeatureSuccess(FtueFeature ftueFeature) {
      // Removing before adding keeps at most one OnFtueCompleted subscription if this success
      // callback runs again for the same feature.
      ftueFeature.ftueCompleted -= this.OnFtueCompleted;
      ftueFeature.ftueCompleted += this.OnFtueCompleted;
    }

    private void OnFtueFeatureFailed() {
      Casino.Log.instance.Error("{0}Feature={1} is null in UserAcquisition", "FtueError:", "feature.UnifiedClient.FtueFeature");
    }

    private void OnFtueCompleted() {
      Tracker.OnFTUECompleted();
    }

    private void OnPreAuthConfigLoaded(PreAuthAppConfig feature) {
      Casino.Log.instance.Channel(TrackerChannel, "UserAcquisitionTracker OnPreAuthConfigLoaded");

      // AnonymousId availability:
      if (UserData.anonymousId != null) {
        // If already available, set it up directly.
        InitializeUserAcquisitionTracking();
      } else {
        // otherwise, wait for it before setup.
        Casino.Log.instance.Channel(TrackerChannel, "Skipping InitializeUserAcquisitionTracking because UserData.anonymousId=null");
        // OnAnonymousIdChanged unsubscribes itself, so this deferred path initializes the Tracker
        // only once.
        UserData.AnonymousIdChanged += OnAnonymousIdChanged;
      }
    }

    private void OnPreAuthConfigFailed() {
      Casino.Log.instance.Channel(TrackerChannel, "OnPreAuthConfigLoaded: !successful or feature not PreAuthAppConfig");
    }

    private void OnAnonymousIdChanged(ZLiveId newID) {
      Casino.Log.instance.Channel(TrackerChannel, "UserAcquisitionTracker OnAnonymousIdChanged");

      // Unsubscribe first so later id changes do not start the Tracker again.
      UserData.AnonymousIdChanged -= OnAnonymousIdChanged;
      InitializeUserAcquisitionTracking();
    }

    private void InitializeUserAcquisitionTracking() {
      Casino.Log.instance.Channel(TrackerChannel, "InitializeUserAcquisitionTracking");

      // Init SDK
      string gameId = Wellezo.Zdk.WellezoConstants.AppId;
      // gameId keeps the WellezoConstants.AppId default unless this feature is cached, in which
      // case the feature's gameId replaces it.
      Casino.FacebookAppId.FacebookAppIdFeature appIdFeature = CasinoApp.instance.features.GetCached<Casino.FacebookAppId.FacebookAppIdFeature>();

      if (appIdFeature != null) {
        gameId = appIdFeature.gameId;
        // Register for updates if FB App changes during runtime.
        appIdFeature.AppIdChanged -= UpdateAppId;
        // Remove-then-add keeps a single handler even though UpdateAppId calls this method again
        // on every app id change.
        appIdFeature.AppIdChanged += UpdateAppId;
      } else {
        Casino.Log.instance.Error("UserAcquisitionTracking: InitializeUserAcquisitionTracking: Unexpected appIdFeature=null. Defaulting gameAppId={0}", gameId);
      }

      if (appIdFeature != null) {
        appId = appIdFeature.appId;
      }

      string userId = UserData.anonymousId.rawValue;
      string appVersion = DeviceInfo.currentDevice.appVersion.ToString();
      TrackerEnvironment environment = TrackerEnvironment.Production;
      TrackerLogLevel logLevel = TrackerLogLevel.Error;

      InitializationOptions options = new InitializationOptions(userId, gameId, environment, appVersion) { LogLevel = logLevel };
      // A false result is only logged; the component keeps running and still forwards events to
      // Tracker.
      bool initialized = Tracker.Initialize(options, new AdjustTracker(Casino.Singleton<UserAcquisitionDefaults>.instance.GetPlatformParameters()));

      if (!initialized) {
        Casino.Log.instance.Error("Could not initialize the UserAcquisition wrapper");
      }
    }

    private void TrackLevelledUp(int level) {
      string levelString = level.ToString();
      // The "UserAcquisitionLevels" lever maps level strings to event names, with
      // UserAcquisitionDefaults.LevelToEventMapping as the fallback. For example, reaching level 5
      // looks up key "5": if the key exists, its value is sent as a custom event; otherwise
      // nothing is tracked.
      var dict = CasinoApp.instance.levers.Get("UserAcquisitionLevels", UserAcquisitionDefaults.LevelToEventMapping);

      if (dict.ContainsKey(levelString)) {
        Tracker.TrackCustomEvent(dict[levelString].ToString());
      }
    }

    /// <summary>
    /// Unity passes true when the app goes to the background and false when it returns.
    /// </summary>
    private void OnApplicationPause(bool wasPaused) {
      if (wasPaused) {
        Tracker.OnApplicationPaused();
      } else {
        Tracker.OnApplicationResumed();
      }
    }

    private void UpdateAppId(string newAppId) {
      Casino.Log.instance.Channel(TrackerChannel, "FLOW: UpdateAppId appId={0} newAppId={1}", appId, newAppId);
      // An equal id only logs. A different one tears the Tracker down before initializing it
      // again, and that initialization also updates appId.
      if (newAppId != appId) {
        Casino.Log.instance.Channel(TrackerChannel, "FLOW: UpdateAppId appId={0} newAppId={1} TearDown and Initialize", appId, newAppId);

        TearDown();
        InitializeUserAcquisitionTracking();
      }
    }

    private void TearDown() {
      Tracker.TearDown();
    }
  }
}
