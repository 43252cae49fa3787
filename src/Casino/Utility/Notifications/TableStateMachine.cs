using System.Collections.Generic;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.StateMachine;
using Wellezo.Poker.Table.State;

namespace Wellezo.Casino.Utility.Notifications
{
    /// <summary>
    /// Runs one table: holds its PokerTableModel, receives the table packets of the active
    /// SmartFox session and hands each to the current TableState, which applies it to the model
    /// and fires the game events that the table UI subscribes to here. Starts in TableSetupState,
    /// waiting for the first table state.
    /// </summary>
    public class TableStateMachine : Wellezo.Casino.StateMachine.StateMachine
    {
        public const string Channel = "TableStateMachine";

        public delegate void GameEventHandler(string eventName, CheckableDictionary data);

        private readonly List<IEventListener> listeners = new List<IEventListener>();
        private event GameEventHandler gameEvents;
        private SmartfoxSession session;
        private bool disposed;

        public override string name
        {
            get { return "Table"; }
        }

        public PokerTableModel table { get; private set; }

        public TableStateMachine(CheckableDictionary tableData)
        {
            table = new PokerTableModel(new Wellezo.Poker.TableConfiguration(tableData));

            SmartfoxConnectionManager.instance.newActiveSession += OnNewActiveSession;
            AttachToSession(SmartfoxConnectionManager.instance.activeSession);

            RequestState(new TableSetupState(this, tableData));
        }

        /// <summary>
        /// A new table was joined with this machine still alive: the model starts over with the
        /// new table's settings. The caller then moves the machine back to TableSetupState.
        /// </summary>
        public void UpdateModel(CheckableDictionary tableData)
        {
            table = new PokerTableModel(new Wellezo.Poker.TableConfiguration(tableData));
        }

        #region Listeners

        /// <summary>
        /// Subscribing twice leaves one subscription.
        /// </summary>
        public void SubscribeToAllEvents(IEventListener listener)
        {
            if (listener != null && !listeners.Contains(listener))
            {
                listeners.Add(listener);
            }
        }

        public void UnsubscribeFromAllEvents(IEventListener listener)
        {
            listeners.Remove(listener);
        }

        public void SubscribeToGameEvents(GameEventHandler handler)
        {
            gameEvents -= handler;
            gameEvents += handler;
        }

        public void UnsubscribeFromGameEvents(GameEventHandler handler)
        {
            gameEvents -= handler;
        }

        /// <summary>
        /// Tells every listener of the event. Listeners may subscribe or unsubscribe while it runs;
        /// the event goes to those subscribed when it was fired.
        /// </summary>
        public void FireEvent(string eventName, CheckableDictionary data)
        {
            if (disposed)
            {
                return;
            }

            List<IEventListener> current = new List<IEventListener>(listeners);
            foreach (IEventListener listener in current)
            {
                listener.OnGameEvent(eventName, data);
            }

            GameEventHandler handlers = gameEvents;
            if (handlers != null)
            {
                handlers(eventName, data);
            }
        }

        /// <summary>
        /// An event meant for the one value of an int variable, such as one seat: the value goes
        /// into the data under variableName. The chips update of a seat also sets that player's
        /// stack in the model ("PlayerChips" of the data) before the event goes out.
        /// </summary>
        public void FireSelectIntEvent(string command, string variableName, int val, CheckableDictionary data)
        {
            Dictionary<string, object> eventData = new Dictionary<string, object>();
            if (data != null)
            {
                foreach (string key in data.keys)
                {
                    eventData[key] = data.GetObject(key);
                }
            }
            eventData[variableName] = val;

            if (command == "PokerOnPlayerChipsUpdated" && data != null && data.Contains("PlayerChips"))
            {
                table.UpdatePlayerStack(val, data.GetLong("PlayerChips", 0L));
            }

            FireEvent(command, new CheckableDictionary(eventData));
        }

        #endregion

        #region Packets

        private void OnNewActiveSession(SmartfoxSession oldSession, SmartfoxSession newSession)
        {
            AttachToSession(newSession);
        }

        private void AttachToSession(SmartfoxSession newSession)
        {
            if (session != null)
            {
                foreach (string command in TableState.TableCommands)
                {
                    session.RemoveResponseHandler(command, OnTablePacket);
                }
            }
            session = newSession;
            if (session != null)
            {
                foreach (string command in TableState.TableCommands)
                {
                    session.AddResponseHandler(command, OnTablePacket);
                }
            }
        }

        /// <summary>
        /// Hands a table packet to the current state. Packets the state has no use for are dropped.
        /// </summary>
        public void OnTablePacket(string command, ISmartFoxPacket packet)
        {
            TableState state = currentState as TableState;
            if (disposed || state == null)
            {
                return;
            }
            if (!state.HandleResponse(command, packet))
            {
                Log.instance.Channel(Channel, "state={0} ignored command={1}", state.name, command);
            }
        }

        #endregion

        public override void NotifyUnhandledEvent(Wellezo.Casino.StateMachine.State requestingState, string eventKey, object eventData)
        {
            Log.instance.Warning("TableStateMachine: unhandled event={0} in state={1}", eventKey, requestingState == null ? "none" : requestingState.name);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (SmartfoxConnectionManager.IsInstanceValid())
            {
                SmartfoxConnectionManager.instance.newActiveSession -= OnNewActiveSession;
            }
            AttachToSession(null);
            base.Dispose(disposing);
            listeners.Clear();
            gameEvents = null;
            disposed = true;
        }
    }
}
