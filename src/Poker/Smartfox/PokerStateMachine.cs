/*
 * Names the events and payload keys that PokerSession sends to this state machine. Each key must
 * match the literal strings PokerSession writes. Initialize enters LobbyState the first time only.
 * Events that no state handles go to the PokerRouter singleton when one exists.
 */
using Wellezo.Casino;
using Wellezo.Casino.StateMachine;
using Wellezo.Poker.Smartfox.States;

namespace Wellezo.Poker.Smartfox
{
	public class PokerStateMachine : StateMachine
	{
		/// <summary>
		/// Event names used with SendEvent; PokerSession sends LoggedIn, PlayNow, the Find events,
		/// LiveJoin, JumpIdleKick and RequestLobby.
		/// </summary>
		public const string LoggedIn = "LoggedIn";

		public const string PlayNow = "PlayNow";

		public const string FindRoom = "FindRoom";

		public const string FindAndBuy = "FindAndBuy";

		public const string FindSitNGo = "FindSitNGo";

		public const string FindShootout = "FindShootout";

		public const string FindJump = "FindJump";

		public const string FindMtt = "FindMtt";

		public const string JumpBustOut = "JumpBustOut";

		public const string JumpIdleKick = "JumpIdleKick";

		public const string RequestLobby = "RequestLobby";

		public const string ReturnedToLobby = "ReturnedToLobby";

		public const string FindingTable = "FindingTable";

		public const string FindTableFailure = "FindTableFailure";

		public const string JumpSitFailure = "JumpSitFailure";

		public const string JoinedNormalTable = "JoinNormal";

		public const string JoinedJumpTable = "JoinJump";

		public const string LiveJoinRoom = "LiveJoin";

		public const string FindingTableStateExit = "FindingTableStateExit";

		/// <summary>
		/// Payload keys inside the CheckableDictionary that travels with an event.
		/// </summary>
		public const string MaxPlayersKey = "maxPlayers";

		public const string SmallBlindKey = "smallBlind";

		public const string BigBlindKey = "bigBlind";

		public const string SpeedKey = "speed";

		public const string BuyInKey = "buyIn";

		public const string BuyInForMaxKey = "buyInForMax";

		public const string EventNameKey = "eventName";

		public const string SubGameConfigKey = "subGameConfig";

		public const string ShootoutConfigIdKey = "shootoutId";

		public const string RoundKey = "round";

		public const string SnuidKey = "snuid";

		public const string ServerIdKey = "serverId";

		public const string RoomIdKey = "roomId";

		public const string MttId = "mttId";

		public const string UberModeKey = "uberModeAvailable";

		public override string name
		{
			get
			{
				return "Poker";
			}
		}

		private bool isInitialized
		{
			get;
			set;
		}

		/// <summary>
		/// The session argument is not stored.
		/// </summary>
		public PokerStateMachine(PokerSession session)
		{
		}

		/// <summary>
		/// The flag is set after the request, so only the first call enters LobbyState.
		/// </summary>
		public void Initialize()
		{
			if (!isInitialized)
			{
				RequestState(new LobbyState());
				isInitialized = true;
			}
		}

		/// <summary>
		/// When no PokerRouter instance exists, the unhandled event is dropped.
		/// </summary>
		public override void NotifyUnhandledEvent(State requestingState, string eventKey, object eventData)
		{
			if (Singleton<PokerRouter>.instance != null)
			{
				Singleton<PokerRouter>.instance.UnhandledSfxEvent(requestingState, eventKey, eventData);
			}
		}
	}
}
