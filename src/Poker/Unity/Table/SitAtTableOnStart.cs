#define CASINO_LOG


using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.Shootout;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.StatTracking;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.Unity.Table
{
	/// <summary>
	///Automatically joins a table once it's created and completely ready at the start of the game
	/// A table is considered ready once the screen has loaded and the table feature is available, because it will error out if it tries to initialize UI components prior
	///So the code checks for the first frame after that. If the table type is tournament, the user sends a tournament sit request
	///Any other types of tables will result it them trying to sit automatically with a predefined amount of chips (maxBuyIn).
	/// </summary>
	public class SitAtTableOnStart : Behavior
	{
		/// <summary>
		/// Tournament sits send this seat number and let the server choose. Hold'em sits send seat
		/// 0 instead.
		/// </summary>
		public const int AnyAvailableSeat = -1;

		private const string ZTrackCounter = "table";
		private const string ZTrackKingdomPlay = "play"; // When tracking time spent in various games.
		private const string ZTrackKingdomMenu = "menu"; // When user taps one of the new table buttons on main screen or in a game.
		private const string ZTrackFamilyNewTable = "new_table"; // When user selects main screen option for a new table.
		private const string ZTrackGenusSuccess = "success"; // Play duration metric event was completed.
		private const string ZTrackGenusSat = "sat"; // New table timing metric has started.
		private const string ZTrackGenusStand = "stood_up"; // New table timing turned out to not generate sitting event.

		public IScreen myScreen;

		private bool screenLoaded;
		/// <summary>
		/// These start as no-op cancelables so OnDestroy can call Cancel unconditionally, even when
		/// no request was ever made.
		/// </summary>
		private ICancelable pokerTableFeatureRequest = EmptyCancelable.Instance;
		private ICancelable shootoutFeatureRequest = EmptyCancelable.Instance;

		/// <summary>
		/// Handlers added here are one-shot. NotifyAutoSitSuccessful clears the event after the
		/// first invocation.
		/// </summary>
		private event OnAutoSitSuccessful onAutoSitSuccessful;

		private delegate void OnAutoSitSuccessful(long buyInAmount);

		/// <summary>
		/// Checks for whether SitAtTableOnStart is initialized.
		/// </summary>
		/// <returns>true if it's initialized, false otherwise.</returns>
		private bool IsInitialized()
		{
			PokerApp pokerApp = PokerApp.instance;
			PokerTableFeature tableFeature
				= pokerApp.features.GetCached<PokerTableFeature>(PokerTableFeature.FeatureKey);
			// Screen load, feature load and tableState packets can arrive in any order. Each entry
			// point checks both conditions, so whichever arrives last triggers the sit.
			bool isInitialized = tableFeature != null && screenLoaded;
			return isInitialized;
		}

		//adding binding events on Start, because some of the SitAtTableOnStart behaviours depend on Table initialization,
		//which happens on SitAtTable event and we don't want to listen for SitAtTable before it happens.
		private void Start()
		{
			myScreen.ScreenLoaded += ScreenLoaded;

			PokerApp pokerApp = PokerApp.instance;
			PokerTableFeature tableFeature
				= pokerApp.features.GetCached<PokerTableFeature>(PokerTableFeature.FeatureKey);

			// Wait for the table feature to be set up.
			if (tableFeature == null)
				this.pokerTableFeatureRequest = pokerApp.features.Request<PokerTableFeature>(OnTableFeatureLoaded);

			// Listen for table state packets
			var smartfoxSession = SmartfoxConnectionManager.instance.activeSession;
			if (smartfoxSession != null)
				smartfoxSession.AddResponseHandler("tableState", OnTableResponse);

			// Moves the tableState handler onto any session that replaces the active one, so
			// packets after a reconnect still reach OnTableResponse.
			SmartfoxConnectionManager.instance.newActiveSession += OnNewSmartfoxSession;
		}

		private void OnDestroy()
		{
			myScreen.ScreenLoaded -= ScreenLoaded;
			pokerTableFeatureRequest.Cancel();
			shootoutFeatureRequest.Cancel();

			// Cancels a pending next-frame SitAtTable so it cannot run on a destroyed component.
			CasinoUtility.CancelInvokeByRequester(this);

			var smartfoxSession = SmartfoxConnectionManager.instance.activeSession;
			if (smartfoxSession != null)
				smartfoxSession.RemoveResponseHandler("tableState", OnTableResponse);

			SmartfoxConnectionManager.instance.newActiveSession -= OnNewSmartfoxSession;
		}

		/// <summary>
		/// Marks the screen as loaded and sits at the table once everything is initialized.
		/// </summary>
		public void ScreenLoaded()
		{
			this.screenLoaded = true;

			//if SitAtTableOnStart is initialized, then sit at the table
			if (IsInitialized())
				SitAtTableOnNextFrame();
		}

		/// <summary>
		/// Table Feature Loaded.
		/// Callback function for table feature request. Triggers when table is loaded.
		/// </summary>
		/// <param name="feature">The loaded table feature.</param>
		private void OnTableFeatureLoaded(PokerTableFeature feature)
		{
			//if SitAtTableOnStart is initialized, then sit at the table
			if (IsInitialized())
				SitAtTableOnNextFrame();
		}

		/// <summary>
		/// On Table Response.
		/// Callback to be invoked when tableState packets are received from server.
		/// </summary>
		/// <param name="commandKey">Command key.</param>
		/// <param name="packet">Packet.</param>
		private void OnTableResponse(string commandKey, ISmartFoxPacket packet)
		{
			if (!IsInitialized())
				return;

			// Every tableState packet after initialization queues another attempt. Repeats are
			// filtered in SitAtTable by the existing-player-data check.
			SitAtTableOnNextFrame();
		}

		/// <summary>
		/// Waits for the next frame before sitting at the table
		/// Necessary because UI hasn't loaded so a lot of screens cause errors because their objects aren't ready
		/// </summary>
		private void SitAtTableOnNextFrame()
		{
			PokerApp pokerApp = PokerApp.instance;
			PokerTableFeature tableFeature
				= pokerApp.features.GetCached<PokerTableFeature>(PokerTableFeature.FeatureKey);

			if (tableFeature == null)
			{
				Wellezo.Casino.Singleton<Wellezo.Casino.Log>.instance.
					Error("class=\"SitAtTableOnStart\" method=\"SitAtTableOnNextFrame\" msg=\"PokerTableFeature is null\"");
				return;
			}

			PokerTableModel pokerTable = tableFeature.table;
			if (pokerTable == null)
			{
				Wellezo.Casino.Singleton<Wellezo.Casino.Log>.instance.
					Error("class=\"SitAtTableOnStart\" method=\"SitAtTableOnNextFrame\" msg=\"PokerTableModel is null\"");
				return;
			}

			if (pokerTable.config == null)
			{
				Wellezo.Casino.Singleton<Wellezo.Casino.Log>.instance.
					Error("class=\"SitAtTableOnStart\" method=\"SitAtTableOnNextFrame\" msg=\"table.config is null\"");
				return;
			}
			//Only handles normal or Tournament game, other type will have its own version of sit
			if (pokerTable.config.gameType.IsNormal())
				CasinoUtility.InvokeOnNextFrame(this, SitAtTable);
		}

		/// <summary>
		/// Sits at table
		/// </summary>
		private void SitAtTable()
		{
			PokerApp pokerApp = PokerApp.instance;
			PokerTableFeature tableFeature
				= pokerApp.features.GetCached<PokerTableFeature>(PokerTableFeature.FeatureKey);

			// AssertTrue does not return on failure, so the null check below is still reached.
			AssertTrue(tableFeature != null,
				"Failed to get loaded feature " + PokerTableFeature.FeatureKey,
				new []{ "PokerTable", ZTrackCounter, "feature" });

			//Don't sit if client already has playerData for own user, because it means
			//this client was already sitting and being asked to sit at the same seat once again,
			//which usually means that client side crashed then player reconnected and Smartfox "reminded"
			//client that player was sitting. It probably shouldn't do this, but this seems to be a by-design
			//feature in Smartfox and everyone is trying to work around it, not ask them to change.
			if (tableFeature != null && tableFeature.GetUserPlayerData() != null)
			{
				Wellezo.Casino.Singleton<Wellezo.Casino.Log>.instance.Warning(
					$"{nameof(SitAtTableOnStart)}.{nameof(SitAtTable)}, no need to seat user since they're already sitting");
				return;
			}

			PokerTableModel pokerTable = tableFeature.table;
			if (pokerTable == null)
			{
				Wellezo.Casino.Singleton<Wellezo.Casino.Log>.instance.Error("Trying to sit at a table with no Poker Table Defined");
				return;
			}

			TableConfiguration config = pokerTable.config;
			if (config == null)
			{
				Wellezo.Casino.Singleton<Wellezo.Casino.Log>.instance.Error("Trying to sit at a table with no Table Configuration Defined");
				return;
			}

			// Mtt tables leave before any analytics report is built or sent.
			if (config.gameType == TableConfiguration.GameType.Mtt)
				return;

			var userData = CasinoApp.instance.user.userData as PokerUserData;
			AssertTrue(userData != null, "PokerUserData was null", new[] { ZTrackCounter });

			// The play report is sent only from the auto-sit callback, after a sit packet has gone
			// out, with the buy-in as its milestone.
			var reportPlay = new ZTrackReport();
			reportPlay.Counter(ZTrackCounter)
				.Kingdom(ZTrackKingdomPlay)
				.Phylum(ZTrackUtil.CurrentGameMode())
				.Genus(ZTrackGenusSuccess);

			var reportSat = new ZTrackReport();
			reportSat.Counter(ZTrackCounter)
				.Kingdom(ZTrackKingdomMenu)
				.Phylum(ZTrackUtil.CurrentGameMode())
				.Family(ZTrackFamilyNewTable);

			ZTrackTableDescription description = ZTrackUtil.CurrentTableDescription();
			if (description != null)
			{
				reportPlay.Value(description.value).Class(description.description);
				reportSat.Value(description.value).Class(description.description);
			}

			if (config.gameType == TableConfiguration.GameType.Tournament)
			{
				// Subscribe before calling SitAtTournament. The non-shootout path notifies
				// synchronously inside the call and would otherwise find no handler.
				onAutoSitSuccessful += buyInAmount =>
				{
					reportPlay.Milestone(buyInAmount);
					reportPlay.Report();
				};
				SitAtTournament();
			}
			else if (config.shouldBuyInOnJoin && config.requestedSmallBlind >= config.smallBlind)
			{
				// Auto buy-in happens only when the config asks for it and the requested small
				// blind is at least the table's small blind. Otherwise the user is not seated.
				onAutoSitSuccessful += buyInAmount =>
				{
					reportPlay.Milestone(buyInAmount);
					reportPlay.Report();
				};
				SitAtHoldem();
				// only report if it is tapped from sit button in screen.
				if(userData.didUseBackMenuNewTableButton)
				{
					// The menu report gets genus "sat" when a sit was attempted and "stood_up"
					// when it was not. The flag is cleared either way, so each button tap reports
					// once.
					reportSat.Genus(ZTrackGenusSat);
					reportSat.Report();
					userData.didUseBackMenuNewTableButton = false;
				}
			}
			else
			{
				// only report if it is tapped from sit button in screen.
				if(userData.didUseBackMenuNewTableButton)
				{
					reportSat.Genus(ZTrackGenusStand);
					reportSat.Report();
					userData.didUseBackMenuNewTableButton = false;
					//Userdata isn't persistent. So reset the flag after report is sent. 
				}
			}
		}

		/// <summary>
		/// Sits at holdem table.
		/// </summary>
		private void SitAtHoldem()
		{
			var pokerApp = CasinoApp.instance;
			PokerTableFeature tableFeature = pokerApp.features.GetCached<PokerTableFeature>(PokerTableFeature.FeatureKey);

			if (tableFeature == null ||
				   tableFeature.table == null ||
				   tableFeature.table.config == null)
				return;

			// A table rebuilt on reconnect sends no sit and fires no notification, so the play
			// report is not sent from here.
			if (tableFeature.isCreatedByReconnect)
				return;

			TableConfiguration config = tableFeature.table.config;
			User user = CasinoApp.instance.user;

			if (user == null)
			{
				Wellezo.Casino.Singleton<Wellezo.Casino.Log>.instance.Error("Trying to sit a table with no authenticated user");
				return;
			}

			PokerUserData userData = user.userData as PokerUserData;
			if (userData == null)
			{
				Wellezo.Casino.Singleton<Wellezo.Casino.Log>.instance.Error("Trying to sit at a table with no user data");
				return;
			}
			var sitPacket = new Sit();

			// Buy-in is the smaller of the user's chips and the table maximum. For example, 5000
			// chips at a 2000 maximum buys in 2000, and 1500 chips buys in 1500.
			long buyInAmount = userData.totalChips >= config.maximumBuyIn
				? config.maximumBuyIn
				: userData.totalChips;


			sitPacket.buyInAmount = buyInAmount;
			sitPacket.seatNumber = 0;
			sitPacket.autoRebuy = config.autoRebuy;
			sitPacket.autoTopOff = config.autoTopOff;

			SmartfoxConnectionManager.instance.SendMessage(sitPacket);
			// Notification fires as soon as the packet is sent, not on a server reply.
			NotifyAutoSitSuccessful(buyInAmount);
		}

		/// <summary>
		/// Sits at tournament.
		/// </summary>
		private void SitAtTournament()
		{
			var pokerApp = CasinoApp.instance;
			PokerTableFeature tableFeature
				= pokerApp.features.GetCached<PokerTableFeature>(PokerTableFeature.FeatureKey);

			if (tableFeature == null ||
				   tableFeature.table == null ||
				   tableFeature.table.config == null)
				return;

			TableConfiguration config = tableFeature.table.config;

			//Preload the shootout Feature, as we need shootout related information to populate shootout sit request the server.
			if (config.tableServerType == ServerInformation.ServerType.Shootout)
			{
				// A shootout sit needs the current round and entry amount, so it waits for
				// ShootoutFeature. OnDestroy cancels this request if it is still pending.
				shootoutFeatureRequest = CasinoApp.instance.features.Request<ShootoutFeature>(OnShootoutFeatureLoaded);
			}
			else
			{
				// A non-shootout tournament sit carries no round and a buy-in of 0.
				SendTournamentSitRequest(new int?(), 0);
			}
		}

		/// <summary>
		/// Sends a request to the server to sit at a tourney.
		/// </summary>
		/// <param name="round">Shootout Round. Can be null for non- shootout.</param>
		/// <param name="buyInAmount">Entry fee for the table.</param>
		private void SendTournamentSitRequest(int? round, long buyInAmount)
		{
			var smartfoxSession = SmartfoxConnectionManager.instance.activeSession as PokerSession;

			AssertTrue(smartfoxSession != null,
				"PokerSession was null",
				new[] { ZTrackCounter, "Smartfox", "network" });

			var sitPacket = new Sit();
			sitPacket.buyInAmount = buyInAmount;
			sitPacket.seatNumber = AnyAvailableSeat;
			// The round is only set for shootouts, so other tournament sits leave it unset.
			if (round != null)
			{
				sitPacket.round = round;
			}

			smartfoxSession.SendMessage(sitPacket);
			NotifyAutoSitSuccessful(buyInAmount);
		}

		/// <summary>
		/// Triggered when the Shootout Feature has been requested..
		/// </summary>
		/// <param name="shootout">Shootout.</param>
		private void OnShootoutFeatureLoaded(ShootoutFeature shootout)
		{
			int? round = shootout.shootoutConfig.userData.currentRound;
			long buyInAmount = shootout.shootoutConfig.setupData.shootoutEntryAmount;

			SendTournamentSitRequest(round, buyInAmount);
		}

		private void NotifyAutoSitSuccessful(long buyInAmount)
		{
			// With no subscriber, for example when nothing was added before the send, this is a
			// no-op.
			if (onAutoSitSuccessful == null)
				return;

			onAutoSitSuccessful(buyInAmount);
			// Clearing after the call makes the report lambdas fire at most once. A later sit
			// subscribes fresh.
			onAutoSitSuccessful = null;
		}

		private void OnNewSmartfoxSession(SmartfoxSession oldSession, SmartfoxSession newSession)
		{
			// Either session may be null: there is no old one on first connect and no new one on
			// disconnect.
			if (oldSession != null)
				oldSession.RemoveResponseHandler("tableState", OnTableResponse);
			if (newSession != null)
				newSession.AddResponseHandler("tableState", OnTableResponse);
		}
	}
}
