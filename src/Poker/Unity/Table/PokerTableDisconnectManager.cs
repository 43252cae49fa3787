/*
 * Classifies table reconnects by comparing state saved when a reconnect starts with the table that
 * is set up afterwards. OnReconnectStarting records whether the user was seated and marks that
 * state valid. Each TableStateReceived that arrives while the table's state machine is in
 * TableSetupState runs OnTableSetupComplete. For normal and Mtt tables created by a reconnect,
 * that method builds a TableReconnectInfo and either fires it at once or queues it for
 * FireQueuedTableReconnectInfo. It then stores the new server and room ids for the next comparison
 * and clears the valid flag.
 */
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;
using Wellezo.Poker.Table.State;
using Wellezo.Poker.UI.Popups;

namespace Wellezo.Poker.Unity.Table
{
    // Instant feature that helps monitor disconnects, and listen for table reconnects.
    // If Reconnect was not used, this feature will still listen for new tables (but ignore
    // disconnect state)
    [CasinoFeature(PokerTableDisconnectManager.Name)]
    public class PokerTableDisconnectManager : InstantFeature
    {
        public const string Name = "TableDisconnectManager";
        public const string LogChannel = "TableDisconnectManager";

        /// <summary>
        /// Holds at most one pending result; it is cleared when fired and at the start of each
        /// table setup.
        /// </summary>
        private TableReconnectInfo queuedTableReconnectInfo;

        /// <summary>
        /// True only between OnReconnectStarting and the next completed setup of a normal or Mtt
        /// table; without it GetTableReconnectInfo returns null.
        /// </summary>
        private bool isDisconnectStateValid;
        /// <summary>
        /// The server and room of the last table set up, recorded in OnTableSetupComplete; both are
        /// 0 until the first setup.
        /// </summary>
        private int serverId;
        private int roomId;
        /// <summary>
        /// Whether the user was seated at the moment the reconnect started.
        /// </summary>
        private bool isUserSeated;

        public delegate void TableReconnectedHandler(TableReconnectInfo reconnectInfo);

        // TableReconnect is invoked when a new table is set up after a
        // disconnect. The reason is set to indicate the reconnect success
        public event TableReconnectedHandler TableReconnected;

        public PokerTableDisconnectManager()
        {
            isDisconnectStateValid = false;
            // Queueing is on until a reconnect turns it off.
            isTableReconnectEventQueueingEnabled = true;

            Wellezo.Casino.Singleton<PokerRouter>.instance.ReconnectStarting += OnReconnectStarting;
            TableState.TableStateReceived += OnNewTableState;
            // The outcome of a table reconnect is shown to the player in the reconnected banner.
            TableReconnected += TableReconnectedBanner.ShowBanner;
        }

        /// <summary>
        /// Returning false keeps the subscriptions and the saved state across every refresh reason.
        /// </summary>
        public override bool ShouldDestroyOnRefresh(FeatureRefreshReason reason)
        {
            return false;
        }

        public bool isTableReconnectEventQueueingEnabled { get; set; }

        /// <summary>
        /// Unsubscribes from the router and from the static TableState event, which would otherwise
        /// keep calling this instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Wellezo.Casino.Singleton<PokerRouter>.instance.ReconnectStarting -= OnReconnectStarting;
            TableState.TableStateReceived -= OnNewTableState;

            base.Dispose(disposing);
        }

        /// <summary>
        /// The logged server and room ids are the ones saved at the last setup, not values read
        /// now. When the banner is in use, queueing is turned off so the result fires as soon as
        /// setup completes; otherwise it waits for FireQueuedTableReconnectInfo.
        /// </summary>
        public void OnReconnectStarting(bool usingBanner)
        {
            isUserSeated = IsUserSeated();
            isDisconnectStateValid = true;

            Logger("Saved disconnect state:\nisUserSeated={0}\nserverId={1}\nroomId={2}",
                   isUserSeated,
                   serverId,
                   roomId);

            isTableReconnectEventQueueingEnabled = !usingBanner;
        }

        /// <summary>
        /// Runs for every received table state but acts only while the machine is in
        /// TableSetupState.
        /// </summary>
        private void OnNewTableState(PokerTableData tableData)
        {
            PokerTableFeature table = PokerApp.instance.features.GetCached<PokerTableFeature>();
            if (table != null && table.tableStateMachine.currentState.name == "TableSetupState")
            {
                OnTableSetupComplete();
            }
        }

        /// <summary>
        /// This takes into account if it's a new table or table reconnect, and if it's a reconnect
        /// what situation we're in. If table reconnect is enabled and it is a reconnect, that
        /// table reconnect event will be honored.
        /// </summary>
        private void OnTableSetupComplete()
        {
            ClearQueuedTableReconnectInfo(); // Make sure we have a clean slate

            PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>();
            if (tableFeature == null || tableFeature.table == null || tableFeature.table.config == null)
            {
                Singleton<Log>.instance.Error("OnTableSetupComplete, failed to retrieve config from feature={0}", PokerTableFeature.Name);
                return;
            }
            // Other game types return before the reconnect check and before the server and room
            // are recorded, so the saved disconnect state stays valid.
            if (!tableFeature.table.config.gameType.IsNormal() && tableFeature.table.config.gameType != TableConfiguration.GameType.Mtt)
            {
                Logger("OnTableSetupComplete, ignoring setup to short-circuit reconnection for gameType={0}",
                       tableFeature.table.config.gameType);
                return;
            }

            bool isReconnecting = tableFeature.isCreatedByReconnect;
            // This local variable shadows the field; GetTableReconnectInfo still compares against
            // the field saved at reconnect start.
            bool isUserSeated = tableFeature.table.isUserSeated;
            Logger("OnTableSetupComplete, isReconnecting={0}, isUserSeated={1}", isReconnecting, isUserSeated);

            if (isReconnecting)
            {
                queuedTableReconnectInfo = GetTableReconnectInfo();
                // With queueing enabled, the info stays queued until a later
                // FireQueuedTableReconnectInfo call.
                if (!isTableReconnectEventQueueingEnabled && IsQueuedTableReconnectInfoAvailable())
                {
                    FireQueuedTableReconnectInfo();
                }
            }

            // setup our data for handling next table creation
            PokerSession session = Singleton<Casino.Smartfox.SmartfoxConnectionManager>.instance.activeSession as PokerSession;
            bool isValidSession = (session != null);
            if (!isValidSession)
            {
                // Without a session, the previous server and room ids are kept, but the disconnect
                // state is still invalidated below.
                Singleton<Log>.instance.Error("StartTableReconnectHandling, Failed to record session information");
            }
            else
            {
                serverId = session.currentServerId;
                roomId = session.roomId;
            }
            isDisconnectStateValid = false;
        }

        public bool IsQueuedTableReconnectInfoAvailable()
        {
            return queuedTableReconnectInfo != null;
        }

        /// <summary>
        /// Clears the queue even when no handler is attached, so each result is delivered at most
        /// once.
        /// </summary>
        public void FireQueuedTableReconnectInfo()
        {
            if (queuedTableReconnectInfo != null && TableReconnected != null)
            {
                TableReconnected(queuedTableReconnectInfo);
            }
            ClearQueuedTableReconnectInfo();
        }

        private void ClearQueuedTableReconnectInfo()
        {
            queuedTableReconnectInfo = null;
        }
        /// <summary>
        /// Reads the seated status before the validity checks. A different server or room gives
        /// NewTable. On the same table: seated now gives SameTableStillSeated, seated before but
        /// not now gives SameTableStoodUp, and seated neither time gives SameTableStillStanding.
        /// </summary>
        private TableReconnectInfo GetTableReconnectInfo()
        {
            bool isNowSeated = IsUserSeated();

            PokerSession session = Singleton<Wellezo.Casino.Smartfox.SmartfoxConnectionManager>.instance.activeSession as PokerSession;

            if (!isDisconnectStateValid)
            {
                Logger("Reconnect attempt ignored, no previous disconnection state");
                return null;
            }
            if (session == null)
            {
                Logger("Reconnect attempt ignored, invalid PokerSession");
                return null;
            }

            ReconnectCase reconnectCase = ReconnectCase.NewTable;

            bool isSameTable = (serverId == session.currentServerId && roomId == session.roomId);
            if (isSameTable)
            {
                bool isSeatedOnError = isUserSeated && !isNowSeated;

                if (isNowSeated)
                {
                    reconnectCase = ReconnectCase.SameTableStillSeated;
                }
                else if (isSeatedOnError)
                {
                    reconnectCase = ReconnectCase.SameTableStoodUp;
                }
                else
                {
                    reconnectCase = ReconnectCase.SameTableStillStanding;
                }
            }
            Logger("Reconnect case={0}\nisUserSeated old={1}, new={2}\nserverId old={3}, new={4}\nroomId old={5}, new={6}",
                   reconnectCase,
                   isUserSeated,
                   isNowSeated,
                   serverId,
                   session.currentServerId,
                   roomId,
                   session.roomId);

            return new TableReconnectInfo(reconnectCase);
        }


        private void Logger(string format, params object[] args)
        {
            Singleton<Log>.instance.Channel(LogChannel, format, args);
        }

        /// <summary>
        /// False when there is no table feature or no table model.
        /// </summary>
        private bool IsUserSeated()
        {
            PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>();
            if (tableFeature == null || tableFeature.table == null)
            {
                return false;
            }
            return tableFeature.table.isUserSeated;
        }


    }

    // packages information about a table reconnect event,
    // including the reason for the reconnect (case)
    public class TableReconnectInfo
    {
        /// <summary>
        /// The case chosen by GetTableReconnectInfo.
        /// </summary>
        public readonly ReconnectCase reconnectCase;

        public TableReconnectInfo(ReconnectCase reconnectCase)
        {
            this.reconnectCase = reconnectCase;
        }
    }
}
