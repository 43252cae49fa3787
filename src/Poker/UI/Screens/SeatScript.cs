/*
 * Chooses which widget a table seat shows (nothing, an invite button, a sit button, the local
 * player's chiclet or another player's chiclet) and keeps one pooled instance of it for this
 * object. Enabling, a seat number change, or any table state machine event recomputes the wanted
 * state in GetState from the table config, the user's seat and whether a player sits here.
 * UpdateState maps that state to a prefab name and asks the prefab pool for an instance, which
 * arrives through the PrefabLoaded callback. Only one pool request may be pending at a time, and
 * currentState moves only once a request has actually been sent.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Utility;
using Wellezo.Casino.StateMachine;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// Sets up the correct widget per seat based on permissions such as:
    /// whether to show a chiclet or job.
    /// </summary>
    public class SeatScript : Wellezo.Casino.Unity.Behavior, IEventListener, ISeatDependent
    {
        /// <summary>
        /// Log channel name used for every diagnostic message from this seat.
        /// </summary>
        public const string Channel
            = "SeatScript";

        /// <summary>
        /// Also compared with the loaded instance's name in PrefabLoaded, so it must equal the name
        /// of the GameObject the pool returns for the seat-listener skip to work.
        /// </summary>
        private const string Prefab_InviteButton
            = "InviteButton";

        private const string Prefab_SitButton
            = "SitButton";

        private const string Prefab_MainPlayerChiclet
            = "MainPlayerChiclet";

        private const string Prefab_PlayerChiclet
            = "PlayerChiclet";

        /// <summary>
        /// ShowingNothing is 0, the default of currentState, and means no widget is shown.
        /// </summary>
        private enum State
        {
            ShowingNothing = 0,
            ShowInviteButton,
            ShowSitButton,
            ShowMainPlayerChiclet,
            ShowPlayerChiclet,
        }

        private SeatManager seatManager;
        private bool prefabRequestInFlight;
        private GameObject prefabInstance;
        /// <summary>
        /// Reset to ShowingNothing on disable and on seat change so that the next UpdateState sees
        /// a change and sends a fresh request even when the same widget is still instanced.
        /// </summary>
        private State currentState; // currently showing

        // valid seat numbers must be >= 0, so this is inherently invalid and forces a refresh the first time
        private int seatNumber
            = -1;

        // initial state visible on start
        private string requestedPrefabName
            = string.Empty;

        /// <summary>
        /// Subscribe for table state machine events, event as they are dispatchered.
        /// </summary>
        private void OnEnable()
        {
            Singleton<Log>.instance.Channel(Channel, "SeatScript.OnEnable: subscribing to table state machine events. seatNumber={0}", seatNumber);

            PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (tableFeature == null || tableFeature.tableStateMachine == null)
            {
                Singleton<Log>.instance.Error("SeatScript.OnEnable: encountered invalid table feature, could not subscribe to events. seatNumber={0}", seatNumber);
                return;
            }
	
            tableFeature.tableStateMachine.SubscribeToAllEvents(this);
            // Refresh at once, since events dispatched while disabled were not received.
            UpdateState();
        }

        /// <summary>
        /// Unsubscribe from table state machine events
        /// </summary>
        private void OnDisable()
        {
            Singleton<Log>.instance.Channel(Channel, "SeatScript.OnDisable: unsubscribing from state machine events. seatNumber={0}", seatNumber);
	
            // Withdraws this seat's pending pool request and clears the in-flight flag; the
            // current widget instance is kept here and only recycled on a state change or in
            // OnDestroy.
            CancelPrefabRequest();
            currentState = State.ShowingNothing;

            PokerTableFeature tableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (tableFeature != null && tableFeature.tableStateMachine != null)
            {
                tableFeature.tableStateMachine.UnsubscribeFromAllEvents(this);
            }
        }

        /// <summary>
        /// Some old code left in for safety.  Moved to OnDestroy from OnDisable
        /// since the View Game requires the pool objects
        /// be sustained when the OnDisable() functions are called.
        /// </summary>
        private void OnDestroy()
        {
            Singleton<Log>.instance.Channel(Channel, "SeatScript.OnDestroy: called. seatNumber={0}", seatNumber);

            // Returns the live widget to the pool, then withdraws any request still pending for
            // this seat.
            if (null != prefabInstance)
            {
                BehaviorSingleton<PrefabPoolManager>.instance.Recycle(prefabInstance);
                prefabInstance = null;
            }

            BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
        }

        /// <summary>
        /// Called when the table state machine dispatches an event; refreshes the seat state.
        /// </summary>
        /// <param name="eventName">
        /// A <see cref="System.String"/>
        /// </param>
        /// <param name="data">
        /// A <see cref="CheckableDictionary"/>
        /// </param>
        public void OnGameEvent(string eventName, CheckableDictionary data)
        {
            Singleton<Log>.instance.Channel(Channel, "SeatScript.OnGameEvent: eventName={0}, seatNumber={1}", eventName, seatNumber);
            // Every event triggers a full recompute whatever its name or data; UpdateState returns
            // early when nothing changed.
            UpdateState();
        }

        public void InitializeSeatListeners(int seatNumber, SeatManager seatManager)
        {
            Singleton<Log>.instance.Channel(Channel, "SeatScript.InitializeSeatListeners: seatNumber={0}", seatNumber);
            // The seat manager is stored before SetSeatNumber so that a widget set up by that
            // refresh receives it in SetupSeatListeners.
            this.seatManager = seatManager;
            SetSeatNumber(seatNumber);
        }

        public void SetSeatNumber(int seatNumber)
        {
            Singleton<Log>.instance.Channel(Channel, "SeatScript.SetSeatNumber: seatNumber={0}", seatNumber);
            // Forces a new request even if the state is unchanged, so the widget is loaded again
            // and initialized with the new seat number.
            currentState = State.ShowingNothing;
            this.seatNumber = seatNumber;
            UpdateState();
        }
        
        private void UpdateState()
        {
            State newState = GetState();
            // An unchanged state ends here, so repeated events send no repeated requests.
            if (newState == currentState)
                return;

            Singleton<Log>.instance.Channel(Channel, "SeatScript.UpdateState switching state from={0} to={1}. seatNumber={2}", currentState, newState, seatNumber);

            string prefabName = string.Empty;

            switch (newState)
            {
                case State.ShowingNothing:
                    prefabName = string.Empty;
                    break;

                case State.ShowInviteButton:
                    prefabName = Prefab_InviteButton;
                    break;

                case State.ShowSitButton:
                    prefabName = Prefab_SitButton;
                    break;

                case State.ShowMainPlayerChiclet:
                    prefabName = Prefab_MainPlayerChiclet;
                    break;

                case State.ShowPlayerChiclet:
                    prefabName = Prefab_PlayerChiclet;
                    break;

                // An unhandled state leaves prefabName empty, so it falls into the clear-out path
                // below.
                default:
                    Singleton<Log>.instance.Warning("SeatScript.UpdateState encountered unhandled state={0}, seatNumber={1}", currentState, seatNumber);
                    break;
            }

            // No widget wanted: drop any pending request, recycle the current widget and record
            // ShowingNothing.
            if (string.IsNullOrEmpty(prefabName))
            {
                CancelPrefabRequest();
                BehaviorSingleton<PrefabPoolManager>.instance.Recycle(prefabInstance);
                prefabInstance = null;

                currentState = State.ShowingNothing;
                return;
            }

            // When RequestPrefab refuses because a request is pending, currentState keeps its old
            // value, so the next event or refresh computes the difference again and retries.
            if (RequestPrefab(prefabName))
            {
                currentState = newState;
            }
        }

        /// <summary>
        /// Priority order: an occupied seat shows a chiclet (the main one if it is the user's own
        /// seat); an empty seat shows a sit button only when the user is unseated (userSeat -1 or
        /// lower) and manual sitting is allowed; otherwise an invite button if invites are allowed,
        /// else nothing. Example: user at seat 2, seat 5 empty, canInviteFriends true gives
        /// ShowInviteButton for seat 5.
        /// </summary>
        private State GetState()
        {
            State newState = State.ShowingNothing;
            PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            // Without a table the result is ShowingNothing, which UpdateState turns into clearing
            // the widget.
            if (tableFeature == null || tableFeature.table == null)
            {
                Singleton<Log>.instance.Warning("SeatScript.GetState encountered invalid table feature, aborting. seatNumber={0}", seatNumber);
                return newState;
            }
            
            // get relevant info
            bool canManualySit = tableFeature.table.config.canManuallySit;
            bool canInviteFriends = tableFeature.table.config.canInviteFriends;
            int playerSeat = tableFeature.table.userSeat;
            bool isSeatTaken = null != tableFeature.GetPlayerDataAtSeat(seatNumber);

            if (isSeatTaken)
            {
                if (playerSeat == seatNumber)
                {
                    newState = State.ShowMainPlayerChiclet;
                }
                else
                {
                    newState = State.ShowPlayerChiclet;
                }
            }
            else if (playerSeat <= -1 && canManualySit)
            {
                newState = State.ShowSitButton;
            }
            else if (canInviteFriends)
            {
                newState = State.ShowInviteButton;
            }

            Singleton<Log>.instance.Channel(Channel, "SeatScript.GetState called, seat={0}, inState={1}, userSeat={2}, canSit={3}, canInviteFriends={4}, isSeatTaken={5}", seatNumber, newState, playerSeat, canManualySit, canInviteFriends, isSeatTaken);

            return newState;
        }

        /// <summary>
        /// Returns true only when a pool request was sent; false for an empty name or while another
        /// request is pending.
        /// </summary>
        private bool RequestPrefab(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName))
                return false;

            if (prefabRequestInFlight)
            {
                Singleton<Log>.instance.Warning("SeatScript.RequestPrefab: request in flight. inflight prefabName={0}, requested prefabName={1}, seatNumber={2}", requestedPrefabName, prefabName, seatNumber);
                return false;
            }
            
            requestedPrefabName = prefabName;
            Singleton<Log>.instance.Channel(Channel, "SeatScript.RequestPrefab: prefabName={0}, seatNumber={1}", prefabName, seatNumber);
            
            // The old widget is recycled before the new one is requested, not when the new one
            // arrives.
            if (null != prefabInstance)
            {
                BehaviorSingleton<PrefabPoolManager>.instance.Recycle(prefabInstance);
                prefabInstance = null;
            }

            prefabRequestInFlight = true;
            // The request is keyed by this script, which lets CancelPrefabRequest and OnDestroy
            // withdraw it, and is given this object's transform.
            BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, requestedPrefabName, gameObject.transform, PrefabLoaded);
            return true;
        }

        /// <summary>
        /// Cancels all in flight data.
        /// </summary>
        private void CancelPrefabRequest()
        {
            // Clearing the flag lets RequestPrefab accept the next request.
            BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
            prefabRequestInFlight = false;
            requestedPrefabName = string.Empty;
        }

        private void PrefabLoaded(GameObject instance)
        {
            // Clearing the flag here lets the next state change send its request.
            prefabRequestInFlight = false;
            prefabInstance = instance;

            // The invite button is the only widget not given seat listeners; the check is by
            // instance name.
            if( Prefab_InviteButton != instance.name )
                SetupSeatListeners(prefabInstance);
        }

        /// <summary>
        /// A null instance is ignored; a widget without a SeatNumberListener is logged as an error
        /// and left uninitialized.
        /// </summary>
        private void SetupSeatListeners(GameObject newObject)
        {
            if (newObject == null)
                return;

            SeatNumberListener seatNumberListener = newObject.GetComponent<SeatNumberListener>();
            if (seatNumberListener == null)
            {
                Singleton<Log>.instance.Error("SeatScript: No SeatNumberListener component. gameObject={0}, seatNumber={1}", newObject.name, seatNumber);
                return;
            }

            seatNumberListener.Initialize(seatNumber, seatManager);
        }
    }
}
