using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Features;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Leagues;
using Wellezo.Poker.Smartfox;

/// <summary>
/// # LeaguesSmartfoxPacketQueing.cs
/// Queues leagues packets before the leagues feature has initialized
/// </summary>
namespace Wellezo.Poker.Unity.Leagues {
  /// <summary>
  /// Collects leaguesUserInfo packets that arrive before the leagues feature is cached. Once it
  /// exists, the packets are replayed into the feature and this component removes itself.
  /// </summary>
  public class LeaguesSmartfoxPacketQueing : Behavior {
    /// <summary>
    /// Leagues packets that are queued up and awaiting the leagues feature's initilization
    /// </summary>
    private Queue<ISmartFoxPacket> packets;

    /// <summary>
    /// Called by Unity when this script starts
    /// </summary>
    private void Start() {
      // The queue is created before any handler is registered, so a response cannot arrive while
      // it is still null.
      this.packets = new Queue<ISmartFoxPacket>();

      //setup session listener for when to resort leagues packets
      Singleton<SmartfoxConnectionManager>.instance.newActiveSession += this.OnNewActiveSession;
      // Covers a session that already exists. Later sessions are picked up through
      // newActiveSession.
      PokerSession pSession = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
      if(pSession != null) {
        pSession.AddResponseHandler("leaguesUserInfo", this.OnLeaguesUserInfoResponse);
      }
      else {
        Log.instance.Warning("null active session, will register session listeners upon new session");
      }
    }

    /// <summary>
    /// Called by Unity when this script is destroyed
    /// </summary>
    private void OnDestroy() {
      PokerSession pSession = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
      if(pSession != null) {
        pSession.RemoveResponseHandler("leaguesUserInfo", this.OnLeaguesUserInfoResponse);
      }

      // Destroy(this) after a flush also runs OnDestroy, which unregisters both the handler and
      // the session listener.
      Singleton<SmartfoxConnectionManager>.instance.newActiveSession -= this.OnNewActiveSession;
    }

    /// <summary>
    /// Called when a new SFS session has been created
    /// </summary>
    /// <param name="oldSfxSession"></param>
    /// <param name="newSfxSession"></param>
    private void OnNewActiveSession(SmartfoxSession oldSfxSession, SmartfoxSession newSfxSession) {
      //remove old session listeners
      PokerSession pSession = oldSfxSession as PokerSession;
      if(pSession != null) {
        // The handler moves from the old session to the new one, so only one session ever feeds
        // the queue.
        pSession.RemoveResponseHandler("leaguesUserInfo", this.OnLeaguesUserInfoResponse);
      }
      //register new session listeners
      PokerSession newSession = newSfxSession as PokerSession;
      if(newSession != null) {
        newSession.AddResponseHandler("leaguesUserInfo", this.OnLeaguesUserInfoResponse);
      }
    }

    /// <summary>
    /// Called when a LeaguesUserInfo packet is gotten
    /// </summary>
    /// <param name="commandName"></param>
    /// <param name="packet"></param>
    private void OnLeaguesUserInfoResponse(string commandName, ISmartFoxPacket packet) {
      if(commandName == "leaguesUserInfo") {
        // The packet is queued before the flush check, so the packet that triggers the flush is
        // delivered in the same pass.
        packets.Enqueue(packet);
      }

      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
      if(leaguesFeature != null) {
        // Give the leagues feature all the packets that haven't been handled yet
        foreach(ISmartFoxPacket queuedPacket in packets) {
          leaguesFeature.OnLeaguesUserInfoResponse("leaguesUserInfo", queuedPacket);
        }

        // Destroy this script, as it has done its job
        Destroy(this);
      }
    }
  }
}
