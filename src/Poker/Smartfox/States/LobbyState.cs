/**********************
   LobbyState
 **********************/

using Wellezo.Casino;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Platform.Network;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;

using Wellezo.Poker.StatTracking;

using ZStringDictionary = System.Collections.Generic.Dictionary<string,string>;

using System;
using System.Collections.Generic;

namespace Wellezo.Poker.Smartfox.States
{

  /// <summary>
  /// Acts as the lobby state of the Smartfox state machine: while active, it turns lobby events and
  /// join responses into a move to FindingTableState or a "ReturnedToLobby" event. OnEnter
  /// registers nine event handlers plus the session's joinOK, joinKO and HyperJoin response
  /// handlers, and OnExit removes the same set, so the two lists must stay paired. A "LoggedIn"
  /// event whose data names a room to rejoin sends a HyperJoin request and sets isRejoiningRoom,
  /// which then suppresses "ReturnedToLobby" when the lobby join succeeds. Every other handled
  /// event key goes to FindingTableState with its data. A failed join simply asks the session to
  /// join the lobby again.
  /// </summary>
  public class LobbyState : State, IStateEventHandler
  {
    private bool isRejoiningRoom = false;

    public LobbyState() { }

    public override string name
    {
      get { return "SFXLobby"; }
    }

    private SmartfoxSession session
    {
      get
      {
        SmartfoxSession s = SmartfoxConnectionManager.instance.activeSession;
        PokerSession p = s as PokerSession;
        if(p != null)
        {
          parentStateMachine = p.stateMachine;
        }
        else
        {
          parentStateMachine = null;
        }
        
        return s;
      }
    }

    // OnEnter
    public override void OnEnter()
    {
      // Set up handlers for Events
      AddEventHandler("LoggedIn", this);
      AddEventHandler("PlayNow", this);
      AddEventHandler("FindRoom", this);
      AddEventHandler("FindAndBuy", this);
      AddEventHandler("FindSitNGo", this);
      AddEventHandler("FindShootout", this);
      AddEventHandler("FindJump", this);
      AddEventHandler("LiveJoin", this);
      AddEventHandler("FindMtt", this);

      // Add Handlers for SFX Commands
      SmartfoxSession s = session;
      if (s != null)
      {
        s.AddResponseHandler("joinOK", OnJoinOk);
        s.AddResponseHandler("joinKO", OnJoinKo);
        s.AddResponseHandler(HyperJoin.Command, OnHyperJoin);
      }
    }

    // OnExit
    public override void OnExit()
    {
      RemoveEventHandler("LoggedIn", this);
      RemoveEventHandler("PlayNow", this);
      RemoveEventHandler("FindRoom", this);
      RemoveEventHandler("FindAndBuy", this);
      RemoveEventHandler("FindSitNGo", this);
      RemoveEventHandler("FindShootout", this);
      RemoveEventHandler("FindJump", this);
      RemoveEventHandler("LiveJoin", this);
      RemoveEventHandler("FindMtt", this);

      // Remove Handlers for SFX Commands
      SmartfoxSession s = session;
      if (s != null)
      {
        s.RemoveResponseHandler("joinOK", OnJoinOk);
        s.RemoveResponseHandler("joinKO", OnJoinKo);
        s.RemoveResponseHandler(HyperJoin.Command, OnHyperJoin);
      }
    }

    // JoinOK
    public void OnJoinOk(string commandName, ISmartFoxPacket packet)
    {
      PokerSession s = session as PokerSession;

      if (s == null)
      {
        Log.instance.Error("Lobby State: Got a Join OK packet with no active poker session!");
        return;
      }

      var p = packet as JoinOk;

      if (p == null)
      {
        Log.instance.Error("Lobby State: Got a bad packet for Join OK!");
        return;
      }

      if (p.isJoiningLobby)
      {
        if (isRejoiningRoom == false)
        {
          s.stateMachine.SendEvent("ReturnedToLobby", new Object());
          Log.instance.Channel("Smartfox", "Successfully joined the lobby!");
        }
      }
      else
      {
        s.stateMachine.RequestState(new FindingTableState(p, true));
      }
    }

    // JoinKo
    private void OnJoinKo(string commandKey, ISmartFoxPacket packet)
    {
      PokerSession p = session as PokerSession;

      if (p == null)
      {
        Log.instance.Error("Lobby State: Got a Join KO packet with no active poker session!");
        return;
      }

      JoinKo o = packet as JoinKo;

      if (o == null)
      {
        Log.instance.Error("Lobby State: Got a bad packet for Join KO!");
        return;
      }

      // We failed to join lobby!
      p.JoinLobby();
    }

    // HyperJoin
    private void OnHyperJoin(string commandKey, ISmartFoxPacket packet)
    {
      HyperJoin j = packet as HyperJoin;

      if (j == null)
      {
        Log.instance.Error("OnHyperJoin called with no HyperJoin Packet");
        return;
      }

      PokerSession s = SmartfoxConnectionManager.instance.activeSession as PokerSession;
      if (s == null)
      {
        //If the player is not currently logged in, don't respond to the packet.
        return;
      }

      s.stateMachine.RequestState(new FindingTableState(this, j));
    }

    public void Execute(State requestingState, string eventKey, object eventData)
    {
      PokerSession s = session as PokerSession;

      if (s == null)
      {
        Log.instance.Error("Lobby State: Got a command with eventKey={0}, but there is no active poker session!", eventKey);
        return;
      }

      if ("LoggedIn" != eventKey)
      {
        s.stateMachine.RequestState(new FindingTableState(this, eventKey, eventData));
        return;
      }

      LogOk response = eventData as LogOk;

      if (response != null && response.rejoinRoom != -1)
      {
        Wellezo.Casino.Platform.SmartFox.Packets.Request.HyperJoin hyperJoin = new Wellezo.Casino.Platform.SmartFox.Packets.Request.HyperJoin();
        hyperJoin.room = response.rejoinRoom;
        hyperJoin.server = s.currentServerId;
        hyperJoin.pass = response.rejoinPass;
        hyperJoin.timestamp = response.rejoinTime;
        hyperJoin.roomType = response.rejoinType;
        SmartfoxConnectionManager.instance.SendMessage(hyperJoin);
        isRejoiningRoom = true;
      }
    }
  }
}
