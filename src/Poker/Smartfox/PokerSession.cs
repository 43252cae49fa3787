/*
 * Manages a poker client's SmartFox connection from server discovery to login. LogIn fetches the
 * server list once and keeps it. The success handler builds a table of servers and a preferred
 * server id per server type, then connects. OnConnected sends the login packet, filled from the
 * endpoint data, device info and the user's poker data. Packet handlers registered in the
 * constructor update user data and the joined room. Join and lobby requests become named events,
 * with key/value payloads, for a PokerStateMachine that SetSessionActivated must start.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Tracking.ZTrack.Tracker;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Requests;

namespace Wellezo.Poker.Smartfox
{
	public class PokerSession : SmartfoxSession
	{
		public delegate void SmartfoxConnectionStartHandler();

		public delegate void SmartfoxLoginRequestSentHandler();

		public delegate void SmartfoxLogKOHandler(string errorMessage);

		public delegate void GetServerListRequestSentHandler();

		public delegate void GetServerListRequestSuccessHandler();

		public delegate void GetServerListRequestFailureHandler(int error);

		public delegate void OnReturnToLobbyInitiatedHandler(bool userInitiatedRtl);

		/// <summary>
		/// The lobbyId property returns this same value as a literal.
		/// </summary>
		public const int LobbyRoomId = 1;

		public const string Zone = "TexasHoldemUp";

		public const int SmartfoxProtocolVersion = 14;

		private const string DefaultLoginFailedBodykey = "errorcode.message.-1";

		private const long NoBuyIn = 0L;

		/// <summary>
		/// -1 is the value the code below uses for a server id that was not found.
		/// </summary>
		private const int NoValidServer = -1;

		/// <summary>
		/// Keys read from the server-list result; the maps under sfx, port and sfxtype are keyed by
		/// server id as a string.
		/// </summary>
		private const string SfxListKey = "sfxlist";

		private const string SfxKey = "sfx";

		private const string SfxPortKey = "port";

		private const string SfxTypeKey = "sfxtype";

		private const string SfxTotalUsersKey = "totalUsers";

		/// <summary>
		/// These events hide base-class events of the same names. Subscribers reached through a
		/// SmartfoxSession reference attach to the base events, not the ones this class raises.
		/// </summary>
		public new event GetServerListRequestFailureHandler GetServerListRequestFailed;

		public new event GetServerListRequestSentHandler GetServerListRequestSent;

		public new event GetServerListRequestSuccessHandler GetServerListRequestSucceeded;

		public new event SmartfoxConnectionStartHandler SmartfoxConnectionStarted;

		public new event SmartfoxLoginRequestSentHandler SmartfoxLoginRequestSent;

		public new event SmartfoxLogKOHandler SmartfoxLogKo;

		public new event OnReturnToLobbyInitiatedHandler OnReturnToLobbyInitiated;

		/// <summary>
		/// Set from totalUsers each time a server list arrives, and 0 when that key is absent.
		/// </summary>
		public long onlineUserCount
		{
			get;
			private set;
		}

		/// <summary>
		/// Kept from LogIn until LogOut or a logKO packet. SendLoginRequest fills it in and sends
		/// it, so it must be set before a connection completes.
		/// </summary>
		private Login loginRequest
		{
			get;
			set;
		}

		/// <summary>
		/// Null until the first successful server-list response; once set, LogIn skips the fetch
		/// and goes straight to connecting or logging in.
		/// </summary>
		private CheckableDictionary endpointVariables
		{
			get;
			set;
		}

		/// <summary>
		/// Hides the base state machine; Dispose sets it to null.
		/// </summary>
		public new PokerStateMachine stateMachine
		{
			get;
			private set;
		}

		public override int lobbyId
		{
			get
			{
				return 1;
			}
		}

		private ServerInformation.ServerType typeToJoin
		{
			get;
			set;
		}

		/// <summary>
		/// Set by ConnectToServer(int) just before connecting; stays 0 until then.
		/// </summary>
		public int currentServerId
		{
			get;
			private set;
		}

		/// <summary>
		/// Null before a server list has arrived or when the current id has no entry.
		/// </summary>
		public ServerInformation currentServer
		{
			get
			{
				if (serverIdToInformation != null && serverIdToInformation.ContainsKey(currentServerId))
				{
					return serverIdToInformation[currentServerId];
				}
				return null;
			}
		}

		/// <summary>
		/// Replaced with a new dictionary on each successful server list.
		/// </summary>
		private Dictionary<int, ServerInformation> serverIdToInformation
		{
			get;
			set;
		}

		/// <summary>
		/// Filled with exactly four entries: Normal, SitNGo, Shootout and Mtt. An id that could not
		/// be read from the endpoint data is stored as -1 or 0.
		/// </summary>
		private Dictionary<ServerInformation.ServerType, int> preferredServerPerType
		{
			get;
			set;
		}

		/// <summary>
		/// The state machine is created here but stays idle until SetSessionActivated calls
		/// Initialize.
		/// </summary>
		public PokerSession()
		{
			stateMachine = new PokerStateMachine(this);
			AddResponseHandlers();
		}

		/// <summary>
		/// The state machine is disposed before the base session, and the disposed flag stops a
		/// second call from repeating either step.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}
			if (stateMachine != null)
			{
				stateMachine.Dispose();
				stateMachine = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Each handler checks the command name and packet type again and only logs when either
		/// does not match.
		/// </summary>
		private void AddResponseHandlers()
		{
			AddResponseHandler("logKO", OnLogKo);
			AddResponseHandler("logOK", OnLogOk);
			AddResponseHandler("joinOK", OnJoinOk);
			AddResponseHandler("userInfo", OnUserInfo);
			AddResponseHandler("pointsUpdate", OnPointsUpdate);
			AddResponseHandler("userLevelledUp", OnUserLevelledUp);
		}

		/// <summary>
		/// On the first call the server list is fetched, and its success handler leads to
		/// ConnectToServer, Connect, OnConnected and finally SendLoginRequest. Once the list is
		/// cached, the login is sent at once if already connected. Otherwise the session connects
		/// to the Normal preferred server, whatever type was chosen before.
		/// </summary>
		public override void LogIn(Login loginRequest, string zone)
		{
			this.loginRequest = loginRequest;
			this.zone = zone;
			if (endpointVariables == null)
			{
				if (this.GetServerListRequestSent != null)
				{
					this.GetServerListRequestSent();
				}
				GetSfxServersEpRequest getSfxServersEpRequest = new GetSfxServersEpRequest();
				getSfxServersEpRequest.Send(ValidateSmartfoxEPResponse, HandleSmartfoxEPRequestSuccess, HandleSmartfoxEPRequestFailure);
			}
			else if (isConnected)
			{
				SendLoginRequest();
			}
			else
			{
				ConnectToServer(ServerInformation.ServerType.Normal);
			}
		}

		/// <summary>
		/// Only the login request is cleared; endpointVariables and the server tables stay, so the
		/// next LogIn skips the server-list fetch.
		/// </summary>
		public override void LogOut()
		{
			base.LogOut();
			loginRequest = null;
		}

		/// <summary>
		/// PlayNow carries a placeholder object as its payload.
		/// </summary>
		public void JoinRoom()
		{
			stateMachine.SendEvent("PlayNow", new object());
		}

		/// <summary>
		/// The buy-in is 0 for a plain room join; only the event name differs from
		/// JoinRoomAndBuyInAtMax.
		/// </summary>
		public void JoinRoom(int maxPlayers, long smallBlind, long bigBlind, string speed, SubGameConfig config = null)
		{
			SendJoinEvent(maxPlayers, smallBlind, bigBlind, speed, 0L, "FindRoom", config);
		}

		public void JoinRoomAndBuyInAtMax(int maxPlayers, long smallBlind, long bigBlind, string speed, SubGameConfig config = null)
		{
			SendJoinEvent(maxPlayers, smallBlind, bigBlind, speed, 0L, "FindAndBuy", config);
		}

		/// <summary>
		/// The payload keys match the ServerIdKey, RoomIdKey, SnuidKey and BuyInForMaxKey constants
		/// of PokerStateMachine.
		/// </summary>
		public void JoinSnuidAtRoom(string snuidToJoin, int serverId, int roomId, bool buyInForMax)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("snuid", snuidToJoin);
			dictionary.Add("serverId", serverId);
			dictionary.Add("roomId", roomId);
			dictionary.Add("buyInForMax", buyInForMax);
			Dictionary<string, object> data = dictionary;
			stateMachine.SendEvent("LiveJoin", new CheckableDictionary(data));
		}

		public void JoinSitNGoTournament(int maxPlayers, long smallBlind, long bigBlind, string speed, long buyIn, SubGameConfig config = null)
		{
			SendJoinEvent(maxPlayers, smallBlind, bigBlind, speed, buyIn, "FindSitNGo", config);
		}

		public void JoinMultiTableTournament(string tournamentId)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("mttId", tournamentId);
			Dictionary<string, object> data = dictionary;
			stateMachine.SendEvent("FindMtt", new CheckableDictionary(data));
		}

		public void JoinShootoutTournament(int round, int shootoutId)
		{
			Dictionary<string, object> data = new Dictionary<string, object>
			{
				{
					"round",
					round
				},
				{
					"shootoutId",
					shootoutId
				}
			};
			stateMachine.SendEvent("FindShootout", new CheckableDictionary(data));
		}

		/// <summary>
		/// The minimum buy-in is stored under the buyIn key.
		/// </summary>
		public void JoinJumpRoom(long smallBlind, long minimumBuyIn)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("smallBlind", smallBlind);
			dictionary.Add("buyIn", minimumBuyIn);
			Dictionary<string, object> data = dictionary;
			stateMachine.SendEvent("FindJump", new CheckableDictionary(data));
		}

		public void JumpRoomIdleKick()
		{
			stateMachine.SendEvent("JumpIdleKick", null);
		}

		/// <summary>
		/// The event name is also written into the payload under eventName, so FindRoom, FindAndBuy
		/// and FindSitNGo payloads can be told apart by their contents alone. A null config is
		/// stored as a null value.
		/// </summary>
		private void SendJoinEvent(int maxPlayers, long smallBlind, long bigBlind, string speed, long buyIn, string eventName, SubGameConfig config)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("maxPlayers", maxPlayers);
			dictionary.Add("smallBlind", smallBlind);
			dictionary.Add("bigBlind", bigBlind);
			dictionary.Add("speed", speed);
			dictionary.Add("buyIn", buyIn);
			dictionary.Add("eventName", eventName);
			dictionary.Add("subGameConfig", config);
			Dictionary<string, object> data = dictionary;
			stateMachine.SendEvent(eventName, new CheckableDictionary(data));
		}

		/// <summary>
		/// The RequestLobby event goes to the state machine before OnReturnToLobbyInitiated
		/// subscribers are told.
		/// </summary>
		public void JoinLobby(bool userInitiatedRtl)
		{
			stateMachine.SendEvent("RequestLobby", new object());
			if (this.OnReturnToLobbyInitiated != null)
			{
				this.OnReturnToLobbyInitiated(userInitiatedRtl);
			}
		}

		public void JoinLobby()
		{
			JoinLobby(false);
		}

		/// <summary>
		/// Passed as the validation callback of the server-list request in LogIn. It requires a
		/// non-empty result whose sfxlist holds sfx, port and sfxtype maps; totalUsers is optional.
		/// </summary>
		public bool ValidateSmartfoxEPResponse(EPResponse response)
		{
			if (!EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
			{
				return false;
			}
			CheckableDictionary resultDictionary = response.GetResultDictionary();
			if (!resultDictionary.Contains("sfxlist"))
			{
				return false;
			}
			CheckableDictionary sfxList = resultDictionary.GetDictionaryCheckable<JSONDictionary>("sfxlist");
			if (!sfxList.Contains("sfx") || !sfxList.Contains("port") || !sfxList.Contains("sfxtype"))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Uses the server's res text when it is non-empty, and otherwise the localized default
		/// message. Unlike HandleSmartfoxEpError, it does not raise GetServerListRequestFailed.
		/// </summary>
		public void HandleSmartfoxEPRequestFailure(EPResponse response)
		{
			string errorMessage = "errorcode.message.-1".ZLocalize();
			string resultMessage = response.payload.GetString("res", string.Empty);
			if (!string.IsNullOrEmpty(resultMessage))
			{
				errorMessage = resultMessage;
			}
			Singleton<AuthFlowTracker>.instance.OnFetchSFXFail(response.errorCode.ToString());
			RaiseLoginFailureEvent(errorMessage);
		}

		/// <summary>
		/// Example: sfx {"3":"a","5":"b"} enumerated with key 3 first gives server 3 and server 5.
		/// Server 3's type becomes typeToJoin, but the connection goes to the preferred server id
		/// for that type, which need not be 3. A type outside the four preferred types falls back
		/// to Normal.
		/// </summary>
		public void HandleSmartfoxEPRequestSuccess(EPResponse response)
		{
			CheckableDictionary resultDictionary = response.GetResultDictionary();
			Singleton<Log>.instance.Channel(base.Channel, "HandleSmartfoxEpSuccess");
			endpointVariables = resultDictionary;
			serverIdToInformation = new Dictionary<int, ServerInformation>();
			preferredServerPerType = new Dictionary<ServerInformation.ServerType, int>();
			CheckableDictionary sfxList = endpointVariables.GetDictionaryCheckable<JSONDictionary>("sfxlist");
			CheckableDictionary addresses = sfxList.GetDictionaryCheckable<JSONDictionary>("sfx");
			CheckableDictionary ports = sfxList.GetDictionaryCheckable<JSONDictionary>("port");
			CheckableDictionary types = sfxList.GetDictionaryCheckable<JSONDictionary>("sfxtype");
			onlineUserCount = sfxList.GetLong("totalUsers", 0L);
			// int.MinValue means no server has been read yet. With an empty sfx map it stays, and
			// the lookup of its entry further down throws KeyNotFoundException.
			int serverIdToConnect = int.MinValue;
			IEnumerator<string> enumerator = addresses.keys.GetEnumerator();
			// Server ids arrive as string keys; a non-numeric key makes int.Parse throw, and two
			// keys that parse to the same id (such as "7" and "07") make Add throw. The first key
			// enumerated decides the server type to join.
			while (enumerator.MoveNext())
			{
				string key = enumerator.Current;
				int serverId = int.Parse(key);
				if (serverIdToConnect == int.MinValue)
				{
					serverIdToConnect = serverId;
				}
				serverIdToInformation.Add(serverId, new ServerInformation());
				serverIdToInformation[serverId].serverAddress = addresses.GetString(key, string.Empty);
				// A missing port reads as "0", which gives port 0; a non-numeric port makes
				// int.Parse throw.
				serverIdToInformation[serverId].serverPort = int.Parse(ports.GetString(key, "0"));
				serverIdToInformation[serverId].DetermineServerType(types.GetString(key, string.Empty));
				Singleton<Log>.instance.Channel(base.Channel, string.Format("HandleSmartfoxEpSuccess: serverId={0} dnsName={1} serverPort={2}", serverId, serverIdToInformation[serverId].serverAddress, serverIdToInformation[serverId].serverPort));
			}
			// The preferred table must be filled before the type check below, which looks up
			// typeToJoin in it.
			PopuplatePreferredServersFromEndpointVariables();
			typeToJoin = serverIdToInformation[serverIdToConnect].serverType;
			if (!preferredServerPerType.ContainsKey(typeToJoin))
			{
				string message = string.Format("Server type: {0} not in preferred list, defaulting to: {1}", typeToJoin, ServerInformation.ServerType.Normal);
				Singleton<Log>.instance.Warning(message);
				typeToJoin = ServerInformation.ServerType.Normal;
			}
			if (this.GetServerListRequestSucceeded != null)
			{
				this.GetServerListRequestSucceeded();
			}
			Singleton<AuthFlowTracker>.instance.OnFetchSFXComplete();
			ConnectToServer(typeToJoin);
		}

		/// <summary>
		/// Each server id is first read as an int and then parsed from a string. When both fail,
		/// the stored id is 0, because int.TryParse sets its output to 0 on failure. The dictionary
		/// is created fresh just before this runs, so the four Add calls cannot collide.
		/// </summary>
		private void PopuplatePreferredServersFromEndpointVariables()
		{
			CheckableDictionary point = endpointVariables.GetDictionaryCheckable<JSONDictionary>("point");
			int normalServerId = point.GetInt("serverID", -1);
			if (normalServerId == -1)
			{
				string normalServerIdText = point.GetString("serverID", null);
				bool normalParsed = int.TryParse(normalServerIdText, out normalServerId);
				if (!normalParsed)
				{
					Singleton<Log>.instance.Error("The connected Smartfox Server does not have any holdem tables.");
				}
			}
			CheckableDictionary mtt = endpointVariables.GetDictionaryCheckable<JSONDictionary>("mtt");
			int mttServerId = mtt.GetInt("serverID", -1);
			if (mttServerId == -1)
			{
				string mttServerIdText = mtt.GetString("serverID", null);
				bool mttParsed = int.TryParse(mttServerIdText, out mttServerId);
				if (!mttParsed)
				{
					Singleton<Log>.instance.Warning("The connected Smartfox Server does not have mtt servers.");
				}
			}
			CheckableDictionary sitNGo = endpointVariables.GetDictionaryCheckable<JSONDictionary>("sitngo");
			int sitNGoServerId = sitNGo.GetInt("sitNGoID", -1);
			if (sitNGoServerId == -1)
			{
				string sitNGoServerIdText = sitNGo.GetString("sitNGoID", null);
				bool sitNGoParsed = int.TryParse(sitNGoServerIdText, out sitNGoServerId);
				if (!sitNGoParsed)
				{
					Singleton<Log>.instance.Error("The connected Smartfox Server does not have any sit n go tables.");
				}
			}
			CheckableDictionary shootout = endpointVariables.GetDictionaryCheckable<JSONDictionary>("shootout");
			int shootoutServerId = -1;
			// Only the first enumerated key of the shootout map is used, and its value is the
			// server id. An empty map leaves -1.
			if (0 < shootout.Count)
			{
				using (IEnumerator<string> enumerator = shootout.keys.GetEnumerator())
				{
					enumerator.MoveNext();
					string key = enumerator.Current;
					shootoutServerId = shootout.GetInt(key, -1);
					if (shootoutServerId == -1)
					{
						string shootoutServerIdText = shootout.GetString(key, null);
						bool shootoutParsed = int.TryParse(shootoutServerIdText, out shootoutServerId);
						if (!shootoutParsed)
						{
							Singleton<Log>.instance.Error("The connected Smartfox Server does not have any shootout tables.");
						}
					}
				}
			}
			preferredServerPerType.Add(ServerInformation.ServerType.Normal, normalServerId);
			preferredServerPerType.Add(ServerInformation.ServerType.SitNGo, sitNGoServerId);
			preferredServerPerType.Add(ServerInformation.ServerType.Shootout, shootoutServerId);
			preferredServerPerType.Add(ServerInformation.ServerType.Mtt, mttServerId);
		}

		/// <summary>
		/// Reports the error code to GetServerListRequestFailed subscribers and then fails the
		/// login. A null or empty result falls back to the localized default message. It always
		/// returns true.
		/// </summary>
		public bool HandleSmartfoxEpError(int error, CheckableDictionary result)
		{
			string errorMessage = "errorcode.message.-1".ZLocalize();
			if (result != null && 0 < result.Count)
			{
				string resultMessage = result.GetString("res", string.Empty);
				if (!string.IsNullOrEmpty(resultMessage))
				{
					errorMessage = resultMessage;
				}
			}
			if (this.GetServerListRequestFailed != null)
			{
				this.GetServerListRequestFailed(error);
			}
			Singleton<AuthFlowTracker>.instance.OnFetchSFXFail(error.ToString());
			RaiseLoginFailureEvent(errorMessage);
			return true;
		}

		/// <summary>
		/// Returns null before a server list has arrived or for an unknown id.
		/// </summary>
		public ServerInformation GetServerInformation(int serverId)
		{
			if (serverIdToInformation != null && serverIdToInformation.ContainsKey(serverId))
			{
				return serverIdToInformation[serverId];
			}
			return null;
		}

		/// <summary>
		/// Picks the shootout server with the smallest maximum round that still covers the
		/// requested round. Example: servers that support up to rounds 1, 3 and 5, with whichRound
		/// 2, give the round-3 server. Servers without a maximum are skipped, and on a tie the
		/// first one enumerated wins. This needs the server list to have arrived, since the loop
		/// reads serverIdToInformation directly.
		/// </summary>
		public void ConnectToShootoutServer(int whichRound)
		{
			int bestServerId = -1;
			int bestRound = int.MaxValue;
			foreach (KeyValuePair<int, ServerInformation> item in serverIdToInformation)
			{
				if (item.Value.serverType != ServerInformation.ServerType.Shootout || !item.Value.maximumShootoutRoundSupported.HasValue)
				{
					continue;
				}
				int maxRound = item.Value.maximumShootoutRoundSupported.Value;
				if (maxRound >= whichRound && maxRound < bestRound)
				{
					bestServerId = item.Key;
					bestRound = maxRound;
				}
			}
			if (bestServerId != -1)
			{
				ConnectToServer(bestServerId);
			}
			else
			{
				Singleton<Log>.instance.Error("Tried to connect to a shootout server, but there are none in the server information dictionary!", "PokerSession", "Shootout", base.Channel);
			}
		}

		/// <summary>
		/// Fails the login when no server list has arrived or the type has no preferred entry. A
		/// preferred id of -1 or 0 also fails in ConnectToServer(int), unless some server has that
		/// id.
		/// </summary>
		public void ConnectToServer(ServerInformation.ServerType serverType)
		{
			Singleton<Log>.instance.Channel(base.Channel, "ConnectToServer serverType={0}, this.preferredServerPerType={1}", serverType, preferredServerPerType);
			if (preferredServerPerType != null && preferredServerPerType.ContainsKey(serverType))
			{
				ConnectToServer(preferredServerPerType[serverType]);
			}
			else
			{
				RaiseLoginFailureEvent("errorcode.message.-1".ZLocalize());
			}
		}

		/// <summary>
		/// This needs a server list, because both the log call and the check read
		/// serverIdToInformation directly. The zone set here is later copied into the login request
		/// by SendLoginRequest.
		/// </summary>
		public void ConnectToServer(int serverId)
		{
			Singleton<Log>.instance.Channel(base.Channel, "ConnectToServer this.serverIdToInformation.ContainsKey({0})={1}", serverId, serverIdToInformation.ContainsKey(serverId));
			if (serverIdToInformation.ContainsKey(serverId))
			{
				ServerInformation serverInformation = serverIdToInformation[serverId];
				currentServerId = serverId;
				typeToJoin = serverInformation.serverType;
				zone = serverInformation.GetZone();
				if (this.SmartfoxConnectionStarted != null)
				{
					this.SmartfoxConnectionStarted();
				}
				Connect(serverInformation.serverAddress, serverInformation.serverPort);
			}
			else
			{
				RaiseLoginFailureEvent("errorcode.message.-1".ZLocalize());
			}
		}

		/// <summary>
		/// Initialize only acts on its first call, so calling this again does nothing.
		/// </summary>
		public override void SetSessionActivated()
		{
			stateMachine.Initialize();
		}

		/// <summary>
		/// The login is sent after the base connection handling has run.
		/// </summary>
		protected override void OnConnected()
		{
			base.OnConnected();
			SendLoginRequest();
		}

		/// <summary>
		/// loginRequest must be non-null, as set by LogIn. The SmartFox credentials are only filled
		/// when the current user's data is PokerUserData; otherwise those fields keep whatever the
		/// caller set.
		/// </summary>
		private void SendLoginRequest()
		{
			Singleton<Log>.instance.Channel(base.Channel, "SendLoginRequest");
			if (endpointVariables == null)
			{
				Singleton<Log>.instance.Error("An attempt to login to SFX is being requested prior to credentials being received!", "PokerSession", base.Channel, "Login");
				return;
			}
			CheckableDictionary phpToSfx = endpointVariables.GetDictionaryCheckable<JSONDictionary>("phpToSfxVars");
			// The login variables sit in a nested map that uses the same key as its parent.
			loginRequest.phpToSfxVars = phpToSfx.GetDictionary("phpToSfxVars");
			// hideGifts defaults to "1" when the endpoint data does not provide it.
			loginRequest.hideGifts = phpToSfx.GetString("hideGifts", "1");
			loginRequest.clientId = (int)DeviceInfo.currentDevice.platformId;
			loginRequest.clientType = DeviceInfo.currentDevice.platformId.ToString();
			loginRequest.zone = zone;
			// The lever can lower the protocol version.
			loginRequest.protocolVersion = CasinoApp.instance.levers.Get("feature.UnifiedClient.smartfoxProtocolVersionDowngrade", SmartfoxProtocolVersion);
			loginRequest.ipid = DeviceInfo.currentDevice.uniqueDeviceId;
			loginRequest.versionName = "Ultron";
			if (CasinoApp.instance.user != null && CasinoApp.instance.user.userData is PokerUserData)
			{
				PokerUserData pokerUserData = CasinoApp.instance.user.userData as PokerUserData;
				loginRequest.zid = pokerUserData.sfxZid;
				loginRequest.password = pokerUserData.sfxHash;
				loginRequest.socialNetworkId = (int)pokerUserData.sfxSnid.rawValue;
			}
			if (this.SmartfoxLoginRequestSent != null)
			{
				this.SmartfoxLoginRequestSent();
			}
			SendMessage(loginRequest);
		}

		/// <summary>
		/// Chips and name come straight from the logOK packet. A userInfo request is sent before
		/// the session is marked logged in. The LoggedIn event then passes the packet to the state
		/// machine.
		/// </summary>
		private void OnLogOk(string commandName, ISmartFoxPacket packet)
		{
			LogOk logOk = packet as LogOk;
			if (logOk == null || commandName != "logOK")
			{
				Singleton<Log>.instance.Error("PokerSession.OnLogOk: wrong packet, aborting. commandName={0}", commandName);
				return;
			}
			PokerUserData pokerUserData = CasinoApp.instance.user.userData as PokerUserData;
			if (pokerUserData == null)
			{
				Singleton<Log>.instance.Error("PokerUserData is null in PokerSession:HandleSmartfoxPacket for command={0}", commandName, "PokerSession", base.Channel);
			}
			else
			{
				pokerUserData.firstName = logOk.name;
				pokerUserData.totalChips = logOk.points;
			}
			Wellezo.Casino.Platform.SmartFox.Packets.Request.UserInfo userInfoRequest = new Wellezo.Casino.Platform.SmartFox.Packets.Request.UserInfo();
			SendMessage(userInfoRequest);
			isLoggedIn = true;
			FireLoggedInEvent();
			stateMachine.SendEvent("LoggedIn", logOk);
		}

		/// <summary>
		/// Clearing loginRequest means a new LogIn must supply one. The general login failure is
		/// raised first, then SmartfoxLogKo with the same localized text.
		/// </summary>
		private void OnLogKo(string commandName, ISmartFoxPacket packet)
		{
			LogKo logKo = packet as LogKo;
			if (logKo == null || commandName != "logKO")
			{
				Singleton<Log>.instance.Error("PokerSession.OnLogKo: wrong packet, aborting. commandName={0}", commandName);
				return;
			}
			loginRequest = null;
			string text = logKo.errorStringLocKey.ZLocalize();
			RaiseLoginFailureEvent(text);
			if (this.SmartfoxLogKo != null)
			{
				this.SmartfoxLogKo(text);
			}
		}

		/// <summary>
		/// The stored roomId is what IsCurrentRoom compares against.
		/// </summary>
		private void OnJoinOk(string commandName, ISmartFoxPacket packet)
		{
			JoinOk joinOk = packet as JoinOk;
			if (joinOk == null || commandName != "joinOK")
			{
				Singleton<Log>.instance.Error("PokerSession.OnJoinOk: wrong packet, aborting. commandName={0}", commandName);
			}
			else
			{
				roomId = joinOk.roomId;
			}
		}

		/// <summary>
		/// A level of 0 is taken to mean this is the first userInfo. The level is read before it is
		/// overwritten, so TrackNewSession runs once. Example: level 0 becomes 12 and is tracked,
		/// and the next userInfo sees 12 and skips tracking.
		/// </summary>
		private void OnUserInfo(string commandName, ISmartFoxPacket packet)
		{
			Wellezo.Casino.Platform.SmartFox.Packets.Response.UserInfo userInfo = packet as Wellezo.Casino.Platform.SmartFox.Packets.Response.UserInfo;
			if (userInfo == null || commandName != "userInfo")
			{
				Singleton<Log>.instance.Error("PokerSession.OnUserInfo: wrong packet, aborting. commandName={0}", commandName);
				return;
			}
			PokerUserData pokerUserData = CasinoApp.instance.user.userData as PokerUserData;
			bool isFirstUserInfo = pokerUserData.level == 0;
			pokerUserData.isRakeEnabled = userInfo.rakeIsEnabled;
			pokerUserData.rakeMaxMultiplier = userInfo.rakeMaxMultiplier;
			pokerUserData.rakePercentage = userInfo.rakePercentage;
			pokerUserData.gold = userInfo.casinoGold;
			pokerUserData.level = userInfo.level.UIntValue();
			pokerUserData.xp = userInfo.xp;
			pokerUserData.xpLevelEnd = userInfo.xpLevelEnd;
			pokerUserData.nextAchievementUnlock = userInfo.nextAchievementUnlock;
			pokerUserData.nextGiftUnlock = userInfo.nextGiftUnlock;
			pokerUserData.nextRoomUnlock = userInfo.nextRoomUnlock;
			if (isFirstUserInfo)
			{
				pokerUserData.TrackNewSession();
			}
		}

		/// <summary>
		/// The update applies only when the packet's zid equals the current user's snid/uid string,
		/// so level-ups for other players are ignored.
		/// </summary>
		private void OnUserLevelledUp(string commandName, ISmartFoxPacket packet)
		{
			UserLevelledUp userLevelledUp = packet as UserLevelledUp;
			if (userLevelledUp == null || commandName != "userLevelledUp")
			{
				Singleton<Log>.instance.Error("PokerSession.OnUserLevelledUp: wrong packet, aborting. commandName={0}", commandName);
				return;
			}
			PokerUserData pokerUserData = CasinoApp.instance.user.userData as PokerUserData;
			string snidUid = SnidUid.CreateSnidUidString(pokerUserData.snid, pokerUserData.uid);
			if (userLevelledUp.zid == snidUid)
			{
				pokerUserData.level = userLevelledUp.level.UIntValue();
			}
		}

		/// <summary>
		/// The chip total is replaced, not added to.
		/// </summary>
		private void OnPointsUpdate(string commandName, ISmartFoxPacket packet)
		{
			PointsUpdate pointsUpdate = packet as PointsUpdate;
			if (pointsUpdate == null || commandName != "pointsUpdate")
			{
				Singleton<Log>.instance.Error("PokerSession.OnPointsUpdate: wrong packet, aborting. commandName={0}", commandName);
				return;
			}
			PokerUserData pokerUserData = CasinoApp.instance.user.userData as PokerUserData;
			pokerUserData.totalChips = pointsUpdate.points;
		}

		/// <summary>
		/// Returns null when there is no user or the user data is not PokerUserData.
		/// </summary>
		public PokerUserData GetUser()
		{
			if (CasinoApp.instance.user != null)
			{
				PokerUserData pokerUserData = CasinoApp.instance.user.userData as PokerUserData;
				return pokerUserData;
			}
			return null;
		}

		/// <summary>
		/// Both the server and the room must match; the room comes from the latest joinOK packet.
		/// </summary>
		public bool IsCurrentRoom(int serverId, int roomId)
		{
			return currentServerId == serverId && this.roomId == roomId;
		}
	}
}
