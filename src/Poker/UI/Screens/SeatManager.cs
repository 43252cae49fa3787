using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// Places the server's seats on the table screen. The screen has fixed seat positions
    /// (seats, and anchors for what hangs off each seat); position 0 is the bottom middle. Once
    /// the user sits, the table turns so that the user's seat is at position 0; before that,
    /// server seat n is at position n. Every position's SeatScript and TableAnchor learns which
    /// server seat it shows, and SetupStateChanged tells when all of them have.
    /// </summary>
    public class SeatManager : Behavior, IEventListener
    {
        public const string Channel = "SeatManager";

        public enum SetupState
        {
            NotStarted,
            Loading,
            Complete
        }

        public delegate void SetupStateChangedHandler(SetupState setupState);

        public event SetupStateChangedHandler SetupStateChanged;

        /// <summary>
        /// The seat positions, by position; found among the children when not set.
        /// </summary>
        public SeatScript[] seats;

        /// <summary>
        /// Anchors by position (may be shorter than seats, or empty).
        /// </summary>
        public TableAnchor[] anchors = new TableAnchor[0];

        private static SeatManager activeInstance;

        private SetupState setupState = SetupState.NotStarted;
        private int rotation = -1;
        private int tableSeats;
        private bool[] anchorsAssigned = new bool[0];
        private ICancelable tableFeatureRequest = EmptyCancelable.Instance;

        public bool setupComplete
        {
            get { return setupState == SetupState.Complete; }
        }

        /// <summary>
        /// The position of a server seat on screen, -1 for a seat outside the table.
        /// </summary>
        public int ConvertToRelativeSeatNumber(int sfxSeatNumber)
        {
            int count = SeatCount();
            if (sfxSeatNumber < 0 || sfxSeatNumber >= count)
            {
                return -1;
            }
            return (sfxSeatNumber - Mathf.Max(rotation, 0) + count) % count;
        }

        /// <summary>
        /// The server seat shown at a position on screen.
        /// </summary>
        public int ConvertToSfxSeatNumber(int relativeSeatNumber)
        {
            int count = SeatCount();
            if (relativeSeatNumber < 0 || relativeSeatNumber >= count)
            {
                return -1;
            }
            return (relativeSeatNumber + Mathf.Max(rotation, 0)) % count;
        }

        /// <summary>
        /// Where a server seat is on screen, null for a seat the screen does not show.
        /// </summary>
        public Transform GetSeatTransform(int sfxSeatNumber)
        {
            int relative = ConvertToRelativeSeatNumber(sfxSeatNumber);
            if (relative < 0 || seats == null || relative >= seats.Length || seats[relative] == null)
            {
                return null;
            }
            return seats[relative].transform;
        }

        /// <summary>
        /// GetSeatTransform of the table screen shown now.
        /// </summary>
        public static Transform GetSeatTransformBySFXSeatNumber(int sfxSeatNumber)
        {
            return activeInstance == null ? null : activeInstance.GetSeatTransform(sfxSeatNumber);
        }

        private void Awake()
        {
            if (seats == null || seats.Length == 0)
            {
                seats = GetComponentsInChildren<SeatScript>(true);
            }
            activeInstance = this;
        }

        private void Start()
        {
            SetState(SetupState.Loading);
            foreach (TableAnchor anchor in anchors)
            {
                if (anchor != null)
                {
                    anchor.StartLoadingPrefabs();
                }
            }
            tableFeatureRequest = CasinoApp.instance.features.Request<PokerTableFeature>(OnTableFeatureLoaded, false);
        }

        private void OnDestroy()
        {
            tableFeatureRequest.Cancel();
            PokerTableFeature tableFeature = CasinoApp.IsInstanceValid() ? CasinoApp.instance.features.GetCached<PokerTableFeature>() : null;
            if (tableFeature != null && tableFeature.tableStateMachine != null)
            {
                tableFeature.tableStateMachine.UnsubscribeFromAllEvents(this);
            }
            if (activeInstance == this)
            {
                activeInstance = null;
            }
        }

        private void OnTableFeatureLoaded(PokerTableFeature tableFeature)
        {
            if (tableFeature.tableStateMachine != null)
            {
                tableFeature.tableStateMachine.SubscribeToAllEvents(this);
            }
            UpdateSeats();
        }

        /// <summary>
        /// Any table event may seat or stand the user or bring a new table, so every event checks
        /// whether the seats must move.
        /// </summary>
        public void OnGameEvent(string eventName, CheckableDictionary data)
        {
            UpdateSeats();
        }

        /// <summary>
        /// Anchors finish loading on their own time, so a setup still loading checks each frame.
        /// </summary>
        private void Update()
        {
            if (setupState == SetupState.Loading && rotation >= 0)
            {
                AssignLoadedAnchors();
            }
        }

        private void UpdateSeats()
        {
            PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
            if (tableFeature == null || tableFeature.table == null)
            {
                return;
            }

            int newRotation = tableFeature.table.isUserSeated ? tableFeature.table.userSeat : 0;
            int newSeats = tableFeature.table.numberOfSeats;
            if (newRotation == rotation && newSeats == tableSeats && setupState == SetupState.Complete)
            {
                return;
            }

            Singleton<Log>.instance.Channel(Channel, "Seats turn from rotation={0} to rotation={1}, seats={2}", rotation, newRotation, newSeats);
            rotation = newRotation;
            tableSeats = newSeats;
            if (setupState == SetupState.Complete)
            {
                SetState(SetupState.Loading);
            }
            AssignSeats();
        }

        /// <summary>
        /// Gives every seat position its server seat now, and the anchors theirs as their prefabs
        /// finish loading.
        /// </summary>
        private void AssignSeats()
        {
            for (int position = 0; seats != null && position < seats.Length; position++)
            {
                if (seats[position] != null)
                {
                    seats[position].InitializeSeatListeners(ConvertToSfxSeatNumber(position), this);
                }
            }
            anchorsAssigned = new bool[anchors.Length];
            AssignLoadedAnchors();
        }

        /// <summary>
        /// Each anchor is told its seat once its prefabs are loaded; complete when all are.
        /// </summary>
        private void AssignLoadedAnchors()
        {
            bool allAssigned = true;
            for (int position = 0; position < anchors.Length; position++)
            {
                TableAnchor anchor = anchors[position];
                if (anchor == null || anchorsAssigned[position])
                {
                    continue;
                }
                if (!anchor.arePrefabsLoaded)
                {
                    allAssigned = false;
                    continue;
                }
                anchor.InitializeSeatListeners(ConvertToSfxSeatNumber(position), this);
                anchorsAssigned[position] = true;
            }

            if (allAssigned)
            {
                SetState(SetupState.Complete);
            }
        }

        /// <summary>
        /// The seats of the table, at most the positions the screen has.
        /// </summary>
        private int SeatCount()
        {
            int positions = seats == null ? 0 : seats.Length;
            if (tableSeats > 0 && (positions == 0 || tableSeats < positions))
            {
                return tableSeats;
            }
            return positions;
        }

        private void SetState(SetupState newState)
        {
            if (setupState == newState)
            {
                return;
            }
            setupState = newState;
            if (SetupStateChanged != null)
            {
                SetupStateChanged(newState);
            }
        }
    }
}
