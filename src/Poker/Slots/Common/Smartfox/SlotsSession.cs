/*
 * Wraps the active SmartFox session for the slots zone. It tracks a slots-specific login flag,
 * sends room-list, join-room, join-game and spin requests, and re-raises validated results as
 * events. The constructor creates a SlotsStateMachine and attaches handlers to the connection
 * manager's active session, moving them whenever the manager reports a new one. Response packets
 * are routed through the state machine's states, and those states call the Broadcast methods here
 * to fire this class's events.
 */
#define CASINO_LOG

using System;
using System.Collections.Generic;

using Wellezo.Casino;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.Network;
using Wellezo.Casino.Platform.Network.State;

using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;

using Wellezo.Casino.Smartfox;

using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Utility;


using Wellezo.Poker.Slots.Common.Smartfox.Packets.Request;
using Wellezo.Poker.Slots.Common.Smartfox.State;
using Wellezo.Poker.Slots.Common.Smartfox.Packets.Response;

namespace Wellezo.Poker.Slots.Common.Smartfox
{
	public class SlotsSession : Singleton<SlotsSession>
	{
		#region Constants

		/// <summary>
		/// Channel name used by every Log.Channel call in this session and in the slots states.
		/// </summary>
		public const string LogChannel = "SlotsDebug";
		public const int SelectorRoomId = -1;
		public const string Zone = "WellezoCasino";
		#endregion

		#region Public Variables

		/// <summary>
		/// Set true only by the login response handler. Cleared by LogOut and by the session's
		/// loggedOut and disconnected events. This differs from smartfoxSession.isLoggedIn, which
		/// is also true when the session is logged into another zone.
		/// </summary>
		public bool isLoggedIn { get; private set;  }
		public int roomId { get; set; }
		public SlotsStateMachine stateMachine { get; private set; }
		public string machineTheme;
		#endregion

		#region Private Variables

		/// <summary>
		/// The session whose handlers are currently attached; OnSmartfoxSessionChange replaces it.
		/// </summary>
		private SmartfoxSession smartfoxSession;
		#endregion

		#region Events

		public event CasinoLoginSuccessful casinoLoginSuccess;
		public event GetRoomListSuccessful getRoomListSuccess;
		public event JoinRoomSuccessful joinRoomSuccess;
		public event SlotsJoinGameSuccessful joinGameSuccess;
		public event SlotsSpinSuccessful spinSuccess;

		#endregion

		#region Public Methods
		
		public SlotsSession()
		{
			this.stateMachine = new SlotsStateMachine(this);

			Singleton<SmartfoxConnectionManager>.instance.newActiveSession += OnSmartfoxSessionChange;
			// Attaches to the session already active at construction; the null old session means
			// nothing is detached.
			OnSmartfoxSessionChange(null, Singleton<SmartfoxConnectionManager>.instance.activeSession);

			// LogIn, LogOut and the send methods dereference smartfoxSession directly, so they
			// need a session to be present by the time they are called.
			if (this.smartfoxSession == null)
			{
				Singleton<Casino.Log>.instance.Error("SlotsSession encountered invalid smartfox session");
			}
		}

		/// <summary>
		/// Handlers are detached from the old session before being attached to the new one, so a
		/// replaced session no longer delivers responses or logout events here. The same method
		/// groups are passed to add and remove, so removal matches the earlier registration.
		/// </summary>
		protected void OnSmartfoxSessionChange(SmartfoxSession oldSession, SmartfoxSession newSession)
		{
			if (oldSession != null)
			{
				oldSession.RemoveResponseHandler("rmList", RoomListReceived);
				oldSession.RemoveResponseHandler("loginRequest", CasinoLoginReceived);

				oldSession.loggedOut -= OnSmartfoxSessionLogoutOrDisconnect;
				oldSession.disconnected -= OnSmartfoxSessionDisconnect;
			}

			if (newSession != null)
			{
				newSession.AddResponseHandler("rmList", RoomListReceived);
				newSession.AddResponseHandler("loginRequest", CasinoLoginReceived);

				newSession.loggedOut += OnSmartfoxSessionLogoutOrDisconnect;
				newSession.disconnected += OnSmartfoxSessionDisconnect;
			}

			this.smartfoxSession = newSession;
		}

		/// <summary>
		/// A disconnect is treated exactly like a logout; the reason and the exception are not
		/// used.
		/// </summary>
		protected void OnSmartfoxSessionDisconnect(DisconnectReason reason, Exception e)
		{
			OnSmartfoxSessionLogoutOrDisconnect();
		}
		
		protected void OnSmartfoxSessionLogoutOrDisconnect()
		{
			this.isLoggedIn = false;
		}
		
		/// <summary>
		/// Does nothing if the slots login has already completed.
		/// </summary>
		public void LogIn()
		{
			if (this.isLoggedIn)
			{
				return;
			}
			
			// When another zone is logged in, the slots login is sent from OnNonSlotsSessionLogOut
			// after that zone's logout completes. Otherwise the request is sent here directly.
			if (this.smartfoxSession.isLoggedIn)
			{
				// need to log out of current zone first
				this.smartfoxSession.loggedOut += OnNonSlotsSessionLogOut;
				// The handler is subscribed before LogOut is called, so it is in place even if
				// loggedOut is raised during the call.
				this.smartfoxSession.LogOut();
			}
			else
			{
				Singleton<Log>.instance.Channel(LogChannel, "Sending Slots Login Request");
				this.smartfoxSession.LogIn(new CasinoLogin(), SlotsSession.Zone);
			}
		}
		
		private void OnNonSlotsSessionLogOut()
		{
			Singleton<Log>.instance.Channel(LogChannel, "Sending Slots Login Request");
			
			// Unsubscribes itself so it runs once per LogIn; otherwise a later logout from the
			// slots zone would send another login.
			this.smartfoxSession.loggedOut -= OnNonSlotsSessionLogOut;
			this.smartfoxSession.LogIn(new CasinoLogin(), SlotsSession.Zone);
		}

		/// <summary>
		/// Clears the slots flag at once without waiting for the server. The underlying logout is
		/// only requested if the session is logged into some zone.
		/// </summary>
		public void LogOut()
		{
			this.isLoggedIn = false;

			if (this.smartfoxSession.isLoggedIn)
			{
				this.smartfoxSession.LogOut();
			}
		}

		/// <summary>
		/// Requests are only sent from here. Their responses reach the states through the state
		/// machine's global handler, not through this class.
		/// </summary>
		private void SendMessage(ISmartFoxRequestPacket message)
		{
			this.smartfoxSession.SendMessage(message);
		}
		
		public void GetRoomList()
		{
			Singleton<Log>.instance.Channel(LogChannel, "Trying to GetRoomList");
			CasinoRoomList request = new CasinoRoomList();
			// Tags the room list request with the slots game type.
			request.gameType = "CASINO_SLOTS";
			SendMessage(request);
		}
		
		public void JoinRoom(int toRoomId)
		{
			Singleton<Log>.instance.Channel(LogChannel, "Trying to JoinRoom");
			CasinoJoinRoom request = new CasinoJoinRoom(toRoomId);
			SendMessage(request);
		}

		/// <summary>
		/// The roomId parameter shadows the property, so the argument is what gets sent, not
		/// this.roomId.
		/// </summary>
		public void JoinGame(int roomId, string theme)
		{
			Singleton<Log>.instance.Channel(LogChannel, "Trying to JoinGame");
			Packets.Request.SlotsJoinGame request = new Packets.Request.SlotsJoinGame(roomId, theme);
			SendMessage(request);
		}
		
		public void Spin(int roomId, string gameId, long bet)
		{
			Packets.Request.SlotsSpin spinRequest = new Packets.Request.SlotsSpin(roomId, gameId, bet);
			SendMessage(spinRequest);
		}
		
		/// <summary>
		/// Re-running BringOnline re-registers the global response handler on the current active
		/// session and resets the machine to SlotsSelectorState, so each login starts again at the
		/// room-list step. The log line reports whether the session is connected, logged in and in
		/// the slots zone.
		/// </summary>
		private void CasinoLoginReceived(string cmdName, ISmartFoxPacket packet)
		{
			this.isLoggedIn = true;
			this.stateMachine.BringOnline(this);
			
			Singleton<Log>.instance.Channel(LogChannel, "[SlotsSession] Is Connected: " + (
					this.smartfoxSession.isConnected &&
					this.smartfoxSession.isLoggedIn &&
					this.smartfoxSession.zone == SlotsSession.Zone
				)
			);
			
			if (this.casinoLoginSuccess != null)
			{
				this.casinoLoginSuccess();
			}
		}

		private void RoomListReceived(string cmdName, ISmartFoxPacket packet)
		{
		}
		
		/// <summary>
		/// The Broadcast methods are called by the states after they accept a response. Each null
		/// check covers the case where an event has no subscribers.
		/// </summary>
		public void BroadcastCasinoRoomListReceived(List<CasinoRoom> rooms)
		{
			if (this.getRoomListSuccess != null)
			{
				this.getRoomListSuccess(rooms);
			}
		}
		
		public void BroadcastJoinRoomReceived()
		{
			if (this.joinRoomSuccess != null)
			{
				this.joinRoomSuccess();
			}
		}
		
		public void BroadcastSlotsJoinGameRecieved(string gameId, string currentMachine, long smartBet)
		{
			if (this.joinGameSuccess != null)
			{
				this.joinGameSuccess(gameId, currentMachine, smartBet);
			}
		}
		
		public void BroadcastSlotsSpinRecieved(Packets.Response.SlotsSpin spinResponse)
		{
			if (this.spinSuccess != null)
			{
				this.spinSuccess(spinResponse);
			}
		}
		#endregion
		#region Delegates
		
		public delegate void CasinoLoginSuccessful();
		public delegate void GetRoomListSuccessful(List<CasinoRoom> rooms);
		public delegate void JoinRoomSuccessful();
		public delegate void SlotsJoinGameSuccessful(string gameId, string currentMachine, long smartBet);
		public delegate void SlotsSpinSuccessful(Packets.Response.SlotsSpin spinResponse);
		#endregion
	}
}
