/*
 * Measures table jumps. Each public start method records the current game phase, server id and a
 * timer, then notes which UI path began the jump and hooks PokerEventHandler onto the poker state
 * machine's global events. The handler waits for "JoinJump", "FindTableFailure" or "RequestLobby".
 * On a join it reports success with fields picked by the source, and on any of the three it clears
 * the source and unhooks itself. All state is static and shared, so a new start overwrites the
 * data of an earlier one.
 */
using Wellezo.Casino;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.StatTracking
{
  public static class JumpFlow
  {
    private enum JumpSource
    {
      JumpNowPressed,
      JumpSitFailureBanner,
      EndOfHand,
      None
    }

    private const string SameServer = "same_server";
    private const string DifferentServer = "different_server";

    private static JumpSource currentSource = JumpSource.None;

    private static string gamePhaseAtStart;
    private static int serverIdAtStart;
    private static StatTimeTracker jumpTimeTracker;

    // @Start methods

    public static void JumpStartedFromJumpNowButton()
    {
      // The source is set after JumpStarted returns, even when JumpStarted left early because no
      // poker session was active.
      JumpStarted();
      currentSource = JumpSource.JumpNowPressed;
    }

    public static void JumpStartedFromFailureBanner()
    {
      JumpStarted();
      currentSource = JumpSource.JumpSitFailureBanner;
    }

    public static void JumpStartedFromEndOfHand()
    {
      JumpStarted();
      currentSource = JumpSource.EndOfHand;
    }

    // @Private methods

    private static void JumpStarted()
    {
      PokerSession smartfoxPokerSession = SmartfoxConnectionManager.instance.activeSession as PokerSession;
      if (smartfoxPokerSession == null)
      {
        return;
      }

      StateMachine smartfoxStateMachine = smartfoxPokerSession.stateMachine;
      if (smartfoxStateMachine == null)
      {
        return;
      }

      gamePhaseAtStart = ZTrackUtil.CurrentGamePhase();
      serverIdAtStart = smartfoxPokerSession.currentServerId;

      // The first jump creates the tracker; later jumps restart the existing one instead of
      // replacing it.
      if (jumpTimeTracker != null)
      {
        jumpTimeTracker.Restart();
      }
      else
      {
        jumpTimeTracker = new StatTimeTracker();
      }
      jumpTimeTracker.Start();

      smartfoxStateMachine.globalEventHandler += PokerEventHandler;
    }

    private static void PokerEventHandler(State requestingState, string eventKey, object eventData)
    {
      PokerSession smartfoxPokerSession = SmartfoxConnectionManager.instance.activeSession as PokerSession;
      if (smartfoxPokerSession == null)
      {
        return;
      }

      StateMachine smartfoxStateMachine = smartfoxPokerSession.stateMachine;
      if (smartfoxStateMachine == null)
      {
        return;
      }

      bool removeListener = false;

      if (eventKey == "JoinJump")
      {
        removeListener = true;

        // JumpNowPressed and EndOfHand report under "jump_now" with server change, duration and
        // phase. The failure banner reports under "oops_banner" with all three left empty. With
        // source None nothing is sent, but the listener is still removed.
        switch (currentSource)
        {
          case JumpSource.JumpNowPressed:
          case JumpSource.EndOfHand:
            TrackJumpSuccess(smartfoxPokerSession, "jump_now", true, true, true);
            removeListener = true;
            break;
          
          case JumpSource.JumpSitFailureBanner:
            TrackJumpSuccess(smartfoxPokerSession, "oops_banner", false, false, false);
            removeListener = true;
            break;

          default:
            break;
        }
      }
      else if (eventKey == "FindTableFailure" || eventKey == "RequestLobby")
      {
        // A search failure or a return to the lobby ends the jump with no report.
        removeListener = true;
      }

      if (removeListener)
      {
        currentSource = JumpSource.None;

        smartfoxStateMachine.globalEventHandler -= PokerEventHandler;
      }
    }

    private static void TrackJumpSuccess(PokerSession currentSession, string kingdom, bool trackIfChangedServers, bool trackJumpDuration, bool trackGamePhase)
    {
      string changedServer = string.Empty;
      if (trackIfChangedServers)
      {
        // For example, a jump that starts on server 3 and joins while the session is still on
        // server 3 yields "same_server".
        changedServer = (currentSession.currentServerId == serverIdAtStart) ? SameServer : DifferentServer;
      }

      string jumpDuration = string.Empty;
      if (trackJumpDuration)
      {
        jumpDuration = jumpTimeTracker.elapsedTimeMilliseconds.ToString();
      }

      string gamePhase = string.Empty;
      if (trackGamePhase)
      {
        gamePhase = gamePhaseAtStart;
      }

      PokerTableFeature pokerTableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
      // Without table config there is no big blind value. The failure call is used instead, and
      // the jump duration is not passed to it.
      if (pokerTableFeature == null || pokerTableFeature.table == null || pokerTableFeature.table.config == null) {
        // The bigblind of the current table is not available.  Skip the sample rate check.
        ZTrackPhpWrapper.FailedToMakeZTrackCall("table", null, kingdom, "jump_poker", gamePhase, changedServer, "jump");
      }
      else {
        // The big blind is sent as the counter's value, sampled at a rate of 10, with the duration
        // passed after the "jump" field.
        Singleton<ZTrackPhpWrapper>.instance.AppendCounterSample("table", pokerTableFeature.table.config.bigBlind.ToString(), kingdom, "jump_poker", gamePhase, changedServer, "jump", jumpDuration, ZTrackPhpWrapper.DefaultTimestamp, 10);
      }
    }
  }
}
