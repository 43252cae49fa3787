/*
 * Times and reports each Smartfox session creation as sampled counters under "sfx_session".
 * PokerRouter events, hooked by RegisterEventListeners, set the session source. On each new
 * creation attempt they restart the overall timer and re-hook this tracker to the active session's
 * events. Those session events time three steps (server list, socket connect, login). The first
 * step seen fixes the flow name sent with every later counter of that attempt. Success and failure
 * counters use separate sample rates read from levers at construction, and Dispose unhooks the
 * router, logout and session handlers.
 */
using System;
using System.Globalization;
using System.Net.Sockets;

using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Platform.Network;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.Smartfox;

namespace Wellezo.Poker.StatTracking
{
  public class SmartfoxTracker : IDisposable
  {
    public const string CounterName = "sfx_session";

    /// <summary>
    /// Starts as cold start. The router can change it, and a user-requested logout switches it to
    /// logout_login for the next session.
    /// </summary>
    private PokerRouter.SessionSource source;
    private StatTimeTracker sessionCreationTimer;
    private StatTimeTracker getServerListTimer;
    private StatTimeTracker serverConnectionTimer;
    private StatTimeTracker loginTimer;
    /// <summary>
    /// Cleared on each creation attempt, so only the first step callback after that sets
    /// creationFlow.
    /// </summary>
    private bool isFlowSet;
    private SmartfoxCreationFlow creationFlow;
    /// <summary>
    /// Taken from the router's source-change event and sent as the value of the "start" counter.
    /// </summary>
    private double secondsSincePaused;
    private int successSampleRate;
    private int failureSampleRate;

    public SmartfoxTracker()
    {
      this.source = PokerRouter.SessionSource.Source_ColdStart;
      this.isFlowSet = false;
      // Both rates fall back to 1 when the lever is not set.
      this.successSampleRate = CasinoApp.instance.levers.Get<int>("feature.UnifiedClient.SmartfoxSuccessStatTrackerSampleRate", 1);
      this.failureSampleRate = CasinoApp.instance.levers.Get<int>("feature.UnifiedClient.SmartfoxFailureStatTrackerSampleRate", 1);
    }

    public void RegisterEventListeners()
    {
      // Removing first keeps repeated calls from subscribing the handlers twice.
      RemovePokerRouterListeners();
      AddPokerRouterListeners();
    }

    // @IDisposable methods

    public void Dispose()
    {
      RemovePokerRouterListeners();
      User u = CasinoApp.instance.user;
      if (u != null)
      {
        u.logout -= OnLogout;
      }
      RemoveSessionListeners();
    }

    // @PokerRouter callbacks

    private void OnSmartfoxSessionSourceChanged(PokerRouter.SessionSource attemptSource, double secondsSincePaused)
    {
      this.source = attemptSource;
      this.secondsSincePaused = secondsSincePaused;
    }

    private void OnNewSmartfoxSessionCreationAttempted()
    {
      this.sessionCreationTimer = new StatTimeTracker();
      this.sessionCreationTimer.Start();
      this.isFlowSet = false;

      // Both calls read whichever session is active when the router raises this event, and move
      // the step listeners onto it without duplicates.
      RemoveSessionListeners();
      AddSessionListeners();

      TrackSuccess("start", GetSourceName(), string.Empty, this.secondsSincePaused.ToString(), string.Empty, string.Empty);
    }

    // @GetServerList callbacks

    private void OnGetSmartfoxServerListRequestSent()
    {
      this.getServerListTimer = new StatTimeTracker();
      this.getServerListTimer.Start();
      // Example: if a login request is the first step seen, the flow is "3_loginrequest", and that
      // name is kept even if later steps run.
      if (!isFlowSet)
      {
        this.creationFlow = SmartfoxCreationFlow.Flow_StartAtGetServerList;
        this.isFlowSet = true;
      }
    }

    private void OnGetServerListRequestSucceeded()
    {
      this.getServerListTimer.Stop();
      TrackSuccess("1_serverlist_success", GetSourceName(), GetFlowName(), this.getServerListTimer.elapsedTimeMilliseconds.ToString(), string.Empty, string.Empty);
    }

    private void OnGetServerListRequestFailed(int error)
    {
      this.getServerListTimer.Stop();

      this.sessionCreationTimer.Stop();
      // Step failures report the total elapsed creation time, not the step's own time, and stop
      // the creation timer.
      TrackFailure("1_serverlist_fail", GetSourceName(), GetFlowName(), this.sessionCreationTimer.elapsedTimeMilliseconds.ToString(), error.ToString(), string.Empty);
    }

    // @Connection callbacks

    private void OnSmartfoxConnectionStarted()
    {
      this.serverConnectionTimer = new StatTimeTracker();
      this.serverConnectionTimer.Start();
      if (!isFlowSet)
      {
        this.creationFlow = SmartfoxCreationFlow.Flow_StartAtConnectToSmartfox;
        this.isFlowSet = true;
      }
    }

    private void OnSmartfoxConnectionSucceeded()
    {
      this.serverConnectionTimer.Stop();
      TrackSuccess("2_socket_success", GetSourceName(), GetFlowName(), this.serverConnectionTimer.elapsedTimeMilliseconds.ToString(), string.Empty, string.Empty);
    }

    private void OnSmartfoxConnectionFailed(System.Exception e)
    {
      this.serverConnectionTimer.Stop();

      this.sessionCreationTimer.Stop();

      string errorCode = string.Empty;
      SocketException se = e as SocketException;
      if (se != null)
      {      
        // Only socket exceptions give a numeric error code; any other exception leaves the field
        // empty.
        errorCode = se.ErrorCode.ToString();
      }

      TrackFailure("2_socket_fail", GetSourceName(), GetFlowName(), this.sessionCreationTimer.elapsedTimeMilliseconds.ToString(), errorCode, string.Empty);
    }

    // @Login callbacks

    private void OnSmartfoxLoginRequestSent()
    {
      this.loginTimer = new StatTimeTracker();
      this.loginTimer.Start();
      if (!isFlowSet)
      {
        this.creationFlow = SmartfoxCreationFlow.Flow_StartAtSmartfoxLogin;
        this.isFlowSet = true;
      }
    }

    private void OnLoggedIn()
    {
      this.loginTimer.Stop();

      this.sessionCreationTimer.Stop();

      User u = CasinoApp.instance.user;
      if (u != null)
      {
        // Remove then add keeps a single logout subscription across repeated logins.
        u.logout -= OnLogout;
        u.logout += OnLogout;
      }

      TrackSuccess("3_loginrequest_success", GetSourceName(), GetFlowName(), this.loginTimer.elapsedTimeMilliseconds.ToString(), string.Empty, string.Empty);
      // Two counters go out on login: the login step's own time, then the whole creation time.
      TrackSuccess("success", GetSourceName(), GetFlowName(), this.sessionCreationTimer.elapsedTimeMilliseconds.ToString(), string.Empty, string.Empty);

    }

    private void OnSmartfoxLogKo(string errorMessage)
    {
      this.loginTimer.Stop();

      this.sessionCreationTimer.Stop();
      TrackFailure("3_loginrequest_fail", GetSourceName(), GetFlowName(), this.sessionCreationTimer.elapsedTimeMilliseconds.ToString(), errorMessage, string.Empty);
    }

    // @OnSmartfoxDisconnect sends

    private void OnSmartfoxDisconnect(DisconnectReason reason, System.Exception e)
    {
      // Graceful disconnects are not reported. Other reasons are sent as the phylum, with the
      // current location in place of the flow name.
      if (reason == DisconnectReason.Graceful)
      {
        return;
      }
      string errorCode = string.Empty;
      SocketException se = e as SocketException;
      if (se != null)
      {      
        errorCode = se.ErrorCode.ToString();
      }
      TrackFailure("disconnect", reason.ToString(), ZTrackUtil.CurrentLocation(), errorCode, string.Empty, string.Empty);
    }

    // @Other callbacks

    private void OnLogout(User user, User.LogoutReason reason)
    {
      if (user != null)
      {
        user.logout -= OnLogout;
      }
      // Other logout reasons leave the source unchanged.
      if (reason == Casino.Auth.User.LogoutReason.UserRequested)
      {
        this.source = PokerRouter.SessionSource.Source_LogoutLogin;
      }
    }

    // @private methods

    private void Track(string kingdom, string phylum, string className, string inputValue, string genus, string milestone, int sampleRate)
    {
      string version = string.Empty;
      if (DeviceInfo.currentDevice != null)
      {
        // The app version is formatted with two decimals and invariant culture, so 1.5 becomes
        // "1.50".
        version = DeviceInfo.currentDevice.appVersion.ToString("F2", CultureInfo.InvariantCulture);
      }

      // The counter name comes first and the step value second. Kingdom, phylum and class come
      // next, then the app version, genus, milestone, default timestamp and sample rate.
      Singleton<ZTrackPhpWrapper>.instance.AppendCounterSample(CounterName, inputValue, kingdom, phylum, className, version, genus, milestone, ZTrackPhpWrapper.DefaultTimestamp, sampleRate);
    }

    private void TrackSuccess(string kingdom, string phylum, string className, string inputValue, string genus, string milestone)
    {
      Track(kingdom, phylum, className, inputValue, genus, milestone, this.successSampleRate);
    }

    private void TrackFailure(string kingdom, string phylum, string className, string inputValue, string genus, string milestone)
    {
      Track(kingdom, phylum, className, inputValue, genus, milestone, this.failureSampleRate);
    }

    private string GetSourceName()
    {
      switch(source)
      {
        case PokerRouter.SessionSource.Source_ColdStart:
          return "cold_start";
        case PokerRouter.SessionSource.Source_WarmStart:
          return "resume";
        case PokerRouter.SessionSource.Source_AutoNetworkReconnect:
          return "auto_reconnect";
        case PokerRouter.SessionSource.Source_ManualNetworkReconnect:
          return "manual_reconnect";
        case PokerRouter.SessionSource.Source_LogoutLogin:
          return "logout_login";
        default:
          // Unmapped sources are logged and reported as "unknown" instead of failing.
          Log.instance.Error("Encountered unsupported source={0}", source);
          return "unknown";
      }
    }

    private string GetFlowName()
    {
      switch(creationFlow)
      {
        case SmartfoxCreationFlow.Flow_StartAtGetServerList:
          return "1_serverlist_2_socket_3_loginrequest";
        case SmartfoxCreationFlow.Flow_StartAtConnectToSmartfox:
          return "2_socket_3_loginrequest";
        case SmartfoxCreationFlow.Flow_StartAtSmartfoxLogin:
          return "3_loginrequest";
        default:
          Log.instance.Error("Encountered unsupported flow={0}", creationFlow);
          return "unknown";
      }
    }

    private void AddSessionListeners()
    {
      PokerSession s = SmartfoxConnectionManager.instance.activeSession as PokerSession;
      if (s != null)
      {
        s.GetServerListRequestSent += OnGetSmartfoxServerListRequestSent;
        s.GetServerListRequestSucceeded += OnGetServerListRequestSucceeded;
        s.GetServerListRequestFailed += OnGetServerListRequestFailed;

        s.SmartfoxConnectionStarted += OnSmartfoxConnectionStarted;
        s.connected += OnSmartfoxConnectionSucceeded;
        s.error += OnSmartfoxConnectionFailed;

        s.SmartfoxLoginRequestSent += OnSmartfoxLoginRequestSent;
        s.loggedIn += OnLoggedIn;
        s.SmartfoxLogKo += OnSmartfoxLogKo;

        s.disconnected += OnSmartfoxDisconnect;
      }
    }

    private void RemoveSessionListeners()
    {
      PokerSession s = SmartfoxConnectionManager.instance.activeSession as PokerSession;
      if (s != null)
      {
        s.GetServerListRequestSent -= OnGetSmartfoxServerListRequestSent;
        s.GetServerListRequestSucceeded -= OnGetServerListRequestSucceeded;
        s.GetServerListRequestFailed -= OnGetServerListRequestFailed;

        s.SmartfoxConnectionStarted -= OnSmartfoxConnectionStarted;
        s.connected -= OnSmartfoxConnectionSucceeded;
        s.error -= OnSmartfoxConnectionFailed;

        s.SmartfoxLoginRequestSent -= OnSmartfoxLoginRequestSent;
        s.loggedIn -= OnLoggedIn;
        s.SmartfoxLogKo -= OnSmartfoxLogKo;

        s.disconnected -= OnSmartfoxDisconnect;
      }
    }

    private void AddPokerRouterListeners()
    {
      Singleton<PokerRouter>.instance.SmartfoxSessionSourceChanged += OnSmartfoxSessionSourceChanged;
      Singleton<PokerRouter>.instance.NewSmartfoxSessionCreated += OnNewSmartfoxSessionCreationAttempted;
    }

    private void RemovePokerRouterListeners()
    {
      Singleton<PokerRouter>.instance.SmartfoxSessionSourceChanged -= OnSmartfoxSessionSourceChanged;
      Singleton<PokerRouter>.instance.NewSmartfoxSessionCreated -= OnNewSmartfoxSessionCreationAttempted;
    }
  }
}
