/*
 * Tracks one multi-table poker tournament for the client and lets callers join it. An initial
 * MttRequest, and any later one from RefreshMttTournamentState, supplies the tournament id, start
 * and joinable times, info page and state. After that, live updates arrive from table state
 * broadcasts and from SmartFox "mttStateUpdate" and "seatingArrangementsUpdated" packets. Every
 * update path writes currentGameState, whose setter raises the refresh event only on a change. It
 * then calls SetMttTableInfo, which stores the latest models, fires the table state machine's
 * tournament start event when an update moves the tournament into progress, and raises
 * MttTableStateUpdated. Session handlers move from the old session to the new one whenever the
 * active SmartFox session changes, and subscriptions are dropped on Dispose.
 */
using System;
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Model.Mtt;
using Wellezo.Casino.Network;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Utility;
using Log = Wellezo.Casino.Singleton<Wellezo.Casino.Log>;
using PokerSession = Wellezo.Poker.Smartfox.PokerSession;

namespace Wellezo.Poker.Features.Mtt
{
    [CasinoFeature("MttFeature")]
    public class MttFeature : AjaxFeature
    {
        //The name of this feature
        public const string Name = "MttFeature";

        //The logging channel for this feature
        public const string Channel = "Mtt";

        /// <summary>
        /// Start time in epoch seconds. SetMttTableInfo sets it from the model's startTime, and
        /// UpdateTournamentState sets it from the response's millisecond timestamp, so whichever
        /// ran last wins.
        /// </summary>
        private double startTimeInSeconds;
        /// <summary>
        /// Epoch second from which IsJoinable returns true. It stays 0 until a response has been
        /// applied, and 0 reads as not joinable.
        /// </summary>
        private double joinableTimeInSeconds;
        /// <summary>
        /// Backing value for currentGameState; write through the property so refresh subscribers
        /// are notified.
        /// </summary>
        private MttState internalServerGameState;
        /// <summary>
        /// True while a state refresh request is outstanding and cleared by HandleStateSuccess or
        /// HandleStateFailure, so bursts of RefreshMttTournamentState calls send a single request.
        /// </summary>
        private bool tournamentStateRequestInFlight;

        /// <summary>
        /// How long for client to display server changed balancing message in milliseconds
        /// Received from the server with seating arrangement updates
        /// </summary>
        public long durationOfBalancedMessageInMilliseconds;

        /// <summary>
        /// Receives the same two models passed to SetMttTableInfo, in the same order.
        /// </summary>
        public delegate void MttTableStateUpdateDelegate(MttStateModel mttModel, TournamentStateModel tournamentModel);
        /// <summary>
        /// Called with the previous and the new state, only when currentGameState actually changes.
        /// </summary>
        public delegate void MttTournamentStateRefreshedDelegate(MttState oldState, MttState newState);

        /// <summary>
        /// Raised at the end of every SetMttTableInfo call, after the models and isInProgress have
        /// been stored.
        /// </summary>
        public event MttTableStateUpdateDelegate MttTableStateUpdated;
        /// <summary>
        /// Kept private so listeners must go through SubscribeToStateRefresh, which prevents double
        /// registration.
        /// </summary>
        private event MttTournamentStateRefreshedDelegate mttTournamentStateRefreshed;

        //Tournament Id of current tournament
        public string tournamentId
        {
            // Null until UpdateTournamentState reads it from a valid response; the parameterless
            // FindMultiTableTournament sends this value.
            get; 
            private set;
        }

        /// <summary>
        /// The last mttModel.IsInProgress() value seen by SetMttTableInfo, compared with each new
        /// model to detect the moment the tournament starts.
        /// </summary>
        public bool isInProgress
        {
            get; 
            private set;
        }

        /// <summary>
        /// A count that decreases as the start time of the tournament approaches
        /// </summary>
        public long countdownTimeInSeconds
        {
            get
            {
                // The cast truncates toward zero, so the count reads 0 once less than a second
                // remains and goes negative after the start: a start of 1000.8 with now at 1000.1
                // gives 0.7, read as 0.
                double now = CasinoUtility.CurrentEpochTimeSeconds();
                return (long)(startTimeInSeconds - now);
            }
        }

        /// <summary>
        /// Data that is intended to be displayed to the player about the tournament
        /// This is first retrieved from the root request containing the start time, 
        /// can be changed later through an immediate request.
        /// </summary>
        public CheckableDictionary infoDictionary { private set; get; }

        /// <summary>
        /// The most recently updated state of the MttModel
        /// </summary>
        public MttStateModel mttModel
        {
            // Null until SetMttTableInfo first runs, so anything reading it early must allow null.
            get;
            private set;
        }

        /// <summary>
        /// The most recently updated state of the TournamentStateModel
        /// </summary>
        public TournamentStateModel tournamentModel
        {
            get; 
            private set;
        }

        public MttState currentGameState
        {
            get { return internalServerGameState; }
            private set 
            {
                // The field is written before subscribers run so they see the new value through
                // the property. Re-applying the same state from several update paths raises
                // nothing.
                MttState oldState = internalServerGameState;
                internalServerGameState = value;
                
                if (oldState != value && mttTournamentStateRefreshed != null)
                {
                    mttTournamentStateRefreshed(oldState, internalServerGameState);
                }
            }
        }

        /// <summary>
        /// How long for client to display server changed balancing message
        /// Received from the server with seating arrangement updates
        /// </summary>
        public float durationOfBalancedMessageInSeconds
        {
            // Converts milliseconds to float seconds: 2500 gives 2.5.
            get { return durationOfBalancedMessageInMilliseconds / 1000f; }
        }
        
        public bool IsJoinable()
        {
            double now = CasinoUtility.CurrentEpochTimeSeconds();
            // A zero joinable time means no response has set it yet. Otherwise the tournament is
            // joinable once the current epoch time reaches it, so joinable 500.0 with now 500.0
            // returns true.
            return joinableTimeInSeconds != 0d && joinableTimeInSeconds <= now;
        }

        public void SubscribeToStateRefresh(MttTournamentStateRefreshedDelegate callback)
        {
            if (callback == null)
            {
                return;
            }
            // Removing first keeps one registration per callback even if it is subscribed twice;
            // removing an absent handler does nothing.
            mttTournamentStateRefreshed -= callback;
            mttTournamentStateRefreshed += callback;
        }

        public void UnsubscribeFromStateRefresh(MttTournamentStateRefreshedDelegate callback)
        {
            mttTournamentStateRefreshed -= callback;
        }
        
        protected override void Dispose(bool disposing)
        {
            // Detaches from the static table state event and from the session before the base
            // cleanup, so those events stop calling into this instance.
            UnsubscribeFromEvents();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Joins the multi-table tournament through the active poker session
        /// </summary>
        public void FindMultiTableTournament()
        {
            // The active session must be a PokerSession. Any other session type, or none, logs an
            // error and skips the join.
            PokerSession session = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
            if (session == null)
            {
                Log.instance.Error("MttFeature.FindMttTournament encountered invalid poker session instance, aborting");
                return;
            }
            
            // Sends the id stored by UpdateTournamentState, which is null before the first valid
            // response.
            session.JoinMultiTableTournament(tournamentId);
        }

        /// <summary>
        /// Joins the tournament of a group (a tournament card or popup names it): the server seats
        /// the player at a table of that group.
        /// </summary>
        public void FindMultiTableTournament(int groupId)
        {
            PokerSession session = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
            if (session == null)
            {
                Log.instance.Error("MttFeature.FindMultiTableTournament encountered invalid poker session instance, aborting, groupId={0}", groupId);
                return;
            }

            // Sends the group id as its decimal string, through the same call the other overload
            // uses for the tournament id.
            session.JoinMultiTableTournament(groupId.ToString());
        }

        public void RefreshMttTournamentState()
        {
            // Only the first call of a burst sends. Later calls made while a request is
            // outstanding are dropped, not queued, until either result handler clears the flag.
            if(!tournamentStateRequestInFlight)
            {
                SendMttStateRequest();
            }
            
            tournamentStateRequestInFlight = true;
        }

        private void SendMttStateRequest()
        {
            MttRequest mttRequest = new MttRequest();
            // Reuses this feature's ValidateResponse, so the four required keys must be present.
            // Unlike the initial load, a success here neither resubscribes nor finishes
            // initialization.
            mttRequest.Send(ValidateResponse, HandleStateSuccess, HandleStateFailure);
        }

        private void OnMttStateModelChanged(Table.PokerTableData table)
        {
            // A broadcast from a table with no tournament data is ignored, and the stored state is
            // left as it was.
            if (table == null || table.mttModel == null || table.tournamentModel == null)
            {
                Log.instance.Channel(Channel, "Received mtt model data is null in {0}", Name);
                return;
            }

            // The state is set before the models, so refresh subscribers run before
            // MttTableStateUpdated listeners.
            currentGameState = table.mttModel.mttState;
            SetMttTableInfo(table.mttModel, table.tournamentModel);
        }

        #region Status
        private void SubscribeToEvents()
        {
            // Remove-then-add keeps a single registration even if this runs more than once.
            Wellezo.Poker.Table.State.TableState.TableStateReceived -= OnMttStateModelChanged;
            Wellezo.Poker.Table.State.TableState.TableStateReceived += OnMttStateModelChanged;
            Singleton<SmartfoxConnectionManager>.instance.newActiveSession -= OnSmartFoxSessionUpdate;
            Singleton<SmartfoxConnectionManager>.instance.newActiveSession += OnSmartFoxSessionUpdate;

            // The session handlers are attached here only when a session is active at this point;
            // a later session gets them through newActiveSession.
            if (Singleton<SmartfoxConnectionManager>.instance.activeSession != null)
            {
                Singleton<SmartfoxConnectionManager>.instance.activeSession.AddResponseHandler("mttStateUpdate", OnMttStatusUpdate);
                Singleton<SmartfoxConnectionManager>.instance.activeSession.AddResponseHandler("seatingArrangementsUpdated", OnSeatingArrangementsUpdated);
                Singleton<SmartfoxConnectionManager>.instance.activeSession.joinedNewRoom -= OnNewRoomJoined;
                Singleton<SmartfoxConnectionManager>.instance.activeSession.joinedNewRoom += OnNewRoomJoined;
            }
        }

        private void UnsubscribeFromEvents()
        {            
            Wellezo.Poker.Table.State.TableState.TableStateReceived -= OnMttStateModelChanged;
            Singleton<SmartfoxConnectionManager>.instance.newActiveSession -= OnSmartFoxSessionUpdate;
            
            if (Singleton<SmartfoxConnectionManager>.instance.activeSession != null)
            {
                // Only the current active session is detached here; a session replaced earlier
                // already lost these handlers in OnSmartFoxSessionUpdate.
                Singleton<SmartfoxConnectionManager>.instance.activeSession.RemoveResponseHandler("mttStateUpdate", OnMttStatusUpdate);
                Singleton<SmartfoxConnectionManager>.instance.activeSession.RemoveResponseHandler("seatingArrangementsUpdated", OnSeatingArrangementsUpdated);
                Singleton<SmartfoxConnectionManager>.instance.activeSession.joinedNewRoom -= OnNewRoomJoined;
            }
        }

        private void SetMttTableInfo(MttStateModel mttModel, TournamentStateModel tournamentModel)
        {
            //Check if the tournament is starting
            bool isStartingTournament = mttModel.IsInProgress() && !isInProgress;
            
            //Set the variables
            startTimeInSeconds = mttModel.startTime;
            // isStartingTournament was computed from the old isInProgress before this line updates
            // it. The start event therefore fires only on a change from not in progress to in
            // progress: false then true fires, true then true does not.
            isInProgress = mttModel.IsInProgress();
            this.mttModel = mttModel;
            this.tournamentModel = tournamentModel;

            if (isStartingTournament)
            {
                // If the table feature or its state machine is missing, the event is skipped, but
                // isInProgress is already updated, so that start is not signalled later.
                Table.PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<Table.PokerTableFeature>();
                if (tableFeature != null && tableFeature.tableStateMachine != null)
                {
                    tableFeature.tableStateMachine.FireEvent("PokerOnTournamentStart", null);
                }
            }

            if (MttTableStateUpdated != null)
            {
                // Listeners receive the same objects now held in mttModel and tournamentModel.
                MttTableStateUpdated(mttModel, tournamentModel);
            }
        }
        #endregion Status
        
        #region Load & Initial Status Request

        protected override AjaxRequest GetRequest()
        {
            // The initial load request; its response goes through ValidateResponse and then
            // HandleSuccess or HandleFailure.
            return new MttRequest();
        }

        protected override bool ValidateResponse(AjaxResponse response)
        {
            // Rejects unsuccessful or empty responses before the key checks, which read
            // responseData.
            if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }

            return CheckResponseData(response);
        }

        private bool CheckResponseData(AjaxResponse response)
        {
            // Each lookup uses a sentinel default: long.MinValue for the timestamps and the empty
            // string for the strings. A key that is missing or holds that exact value fails
            // validation. The info page key is not required.
            return response.responseData.GetLong(MttRequest.StartTimestampKey, long.MinValue) != long.MinValue
                && response.responseData.GetLong(MttRequest.JoinableTimestampKey, long.MinValue) != long.MinValue
                && response.responseData.GetString(MttRequest.TournamentStateKey, string.Empty) != string.Empty
                && response.responseData.GetString(MttRequest.TournamentIdKey, string.Empty) != string.Empty;
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            // Applying the state first means tournamentId and the times are set before
            // FinishInitialization reports the load.
            HandleStateSuccess(response);
            // Live update handlers are attached only after the first valid response.
            SubscribeToEvents();
            FinishInitialization(true);
        }

        private void HandleStateSuccess(AjaxResponse response)
        {
            // Cleared before parsing so a later refresh can send again.
            tournamentStateRequestInFlight = false;
            UpdateTournamentState(response);
        }

        private void UpdateTournamentState(AjaxResponse response)
        {
            // Grab the tournamentId from response
            tournamentId = response.responseData.GetStringStrict(MttRequest.TournamentIdKey);
            
            // If the table feature already holds MTT data, apply it too
            Table.PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<Table.PokerTableFeature>();
            // Any models the table feature already holds are applied first; the start time they
            // set is then replaced by the response timestamp below.
            if (tableFeature != null && 
                tableFeature.table != null && 
                tableFeature.table.mttModel != null && 
                tableFeature.table.tournamentModel != null)
            {
                SetMttTableInfo(tableFeature.table.mttModel, tableFeature.table.tournamentModel);
            }
            
            //Parse response data
            long startTimeInMilliseconds = response.responseData.GetLongStrict(MttRequest.StartTimestampKey);
            long joinableTimeInMilliseconds = response.responseData.GetLongStrict(MttRequest.JoinableTimestampKey);
            // Converts milliseconds to seconds, so 90500 becomes 90.5, the unit that
            // countdownTimeInSeconds and IsJoinable compare against
            // CasinoUtility.CurrentEpochTimeSeconds.
            startTimeInSeconds = TimeSpan.FromMilliseconds(startTimeInMilliseconds).TotalSeconds;
            joinableTimeInSeconds = TimeSpan.FromMilliseconds(joinableTimeInMilliseconds).TotalSeconds;
            
            //Set info from request
            infoDictionary = response.responseData.GetDictionaryCheckable<CheckableDictionary>(MttRequest.TournamentInfoKey);
            
            //Set state from request
            string tournamentStateString = response.responseData.GetString(MttRequest.TournamentStateKey, string.Empty);
            // The empty-string default cannot reach this point on a validated response, since
            // validation required a non-empty state.
            MttState parsedState = MttStateParser.ParseFromString(tournamentStateString);

            //Update game state to synchronize time with clients due to server's slight delay
            currentGameState = CheckDelayedStateChange(parsedState);
        }

        /// <summary>
        /// A state that still reads CheckingIn once the countdown has reached 0 becomes
        /// RegistrationClosed; any other state passes through unchanged. Because
        /// countdownTimeInSeconds truncates, this applies from under a second before the start, for
        /// example with a start of 100.5 and now at 100.0.
        /// </summary>
        private MttState CheckDelayedStateChange(MttState mttState)
        {
            //1. The start time has passed
            //2. You're in checking in state  
            return countdownTimeInSeconds <= 0L
                       && mttState == MttState.CheckingIn ? MttState.RegistrationClosed : mttState;
        }

        protected override void HandleFailure(AjaxResponse response)
        {
            // Clears the in-flight flag and reports a failed load; no live update handlers are
            // attached in this case.
            HandleStateFailure(response);
            FinishInitialization(false);
        }

        private void HandleStateFailure(AjaxResponse response)
        {
            tournamentStateRequestInFlight = false;
        }

        private void OnSmartFoxSessionUpdate(SmartfoxSession oldSession, SmartfoxSession newSession)
        {
            //new poker session, reset balance message duration
            durationOfBalancedMessageInMilliseconds = 0;

            // Handlers move from the old session to the new one so live updates keep arriving on
            // the replacement; either side may be null.
            if (oldSession != null)
            {
                oldSession.RemoveResponseHandler("mttStateUpdate", OnMttStatusUpdate);
                oldSession.RemoveResponseHandler("seatingArrangementsUpdated", OnSeatingArrangementsUpdated);
                oldSession.joinedNewRoom -= OnNewRoomJoined;
            }
            if (newSession != null)
            {
                newSession.AddResponseHandler("mttStateUpdate", OnMttStatusUpdate);
                newSession.AddResponseHandler("seatingArrangementsUpdated", OnSeatingArrangementsUpdated);
                newSession.joinedNewRoom += OnNewRoomJoined;
            }
        }

        private void OnNewRoomJoined(int fromRoomId, int toRoomId)
        {
            if (toRoomId == 1)
            {
                //going to lobby, clear balancing message duration, since duration is only applicable in mtt tables
                durationOfBalancedMessageInMilliseconds = 0;
            }
        }

        private void OnSeatingArrangementsUpdated(string commandKey, ISmartFoxPacket packet)
        {
            Wellezo.Casino.Platform.SmartFox.Packets.Response.SeatingArrangementsUpdated packetValue = (Wellezo.Casino.Platform.SmartFox.Packets.Response.SeatingArrangementsUpdated) packet;
            // Overwritten by each packet and reset to 0 on a session change or a join of room 1.
            durationOfBalancedMessageInMilliseconds = packetValue.durationInMilliseconds;
        }

        private void OnMttStatusUpdate(string commandKey, ISmartFoxPacket packet)
        {
            // Packets of any other type are ignored.
            Wellezo.Casino.Platform.SmartFox.Packets.Response.MttStateUpdate packetValue = packet as Wellezo.Casino.Platform.SmartFox.Packets.Response.MttStateUpdate;

            if (packetValue == null)
            {
                return;
            }
            
            // Uses the same order as OnMttStateModelChanged: state first, then models.
            currentGameState = packetValue.mtt.mttState;
            SetMttTableInfo(packetValue.mtt, packetValue.tournamentState);
        }
        
        #endregion Load & Initial Status Request
    }
}
