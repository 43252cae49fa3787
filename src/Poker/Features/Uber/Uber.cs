/*
 * Reads, through the Uber_GetStatus ajax request at initialization, whether uber mode is available
 * and whether the player is authed, and keeps a persisted uberModeActivated flag shared by all
 * instances. JoinRoom sets the flag when it joins a room through the active poker session, and
 * OnSmartfoxEvent clears it when that session's state machine raises ReturnedToLobby. Init
 * subscribes to the current session, newActiveSession moves the listener to each replacement
 * session, and Dispose removes both subscriptions. Deauth sends Uber_Deauth and clears authed on
 * success.
 */
using System;

using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Utility;

using Wellezo.Poker.Smartfox;

namespace Wellezo.Poker.Features.Uber
{
    [Wellezo.Poker.FeatureFramework.PokerFeature(Name)]
    public sealed class Uber : AjaxFeature
    {
        public const string Name = "feature.UnifiedClient.Uber";

        private const string UberModeKey = "u";
        private const string AuthedKey = "a";

        /// <summary>
        /// Static, so the flag is shared across instances and kept in player prefs under
        /// "UberMode_" plus the inner key; a stored string that bool.TryParse rejects reads as
        /// false.
        /// </summary>
        private static readonly UberModeActivatedStorage UberModeActivatedStore = 
            new UberModeActivatedStorage(new CachedTypedStorage<string, bool>(new TypedPlayerPrefsStorage<string, bool>(
                serialized =>
                {
                    bool parsed;
                    return bool.TryParse(serialized, out parsed) && parsed;
                },
                flag => flag.ToString(),
                key => "UberMode_" + key)));

        /// <summary>
        /// The setter is private, so only this class changes the flag, through JoinRoom and the
        /// ReturnedToLobby event.
        /// </summary>
        public static bool uberModeActivated
        {
            get { return UberModeActivatedStore.Get(); }
            private set { UberModeActivatedStore.Set(value); }
        }

        public bool authed { get; private set; }
        public bool uberModeAvailable { get; private set; }

        protected override void Init()
        {
            base.Init();
            // If the active session is null or not a PokerSession at this point,
            // AddSmartfoxSessionListeners does nothing, and the next session switch attaches the
            // listener instead.
            AddSmartfoxSessionListeners(SmartfoxConnectionManager.instance.activeSession as PokerSession);
            SmartfoxConnectionManager.instance.newActiveSession += OnNewSmartfoxSession;
        }

        private void AddSmartfoxSessionListeners(PokerSession session)
        {
            if (session != null)
            {
                session.stateMachine.globalEventHandler += OnSmartfoxEvent;
            }
        }

        private void RemoveSmartfoxSessionListeners(PokerSession session)
        {
            if (session != null)
            {
                session.stateMachine.globalEventHandler -= OnSmartfoxEvent;
            }
        }

        private void OnNewSmartfoxSession(SmartfoxSession oldSession, SmartfoxSession newSession)
        {
            // Removing the handler from the old session before adding it to the new one keeps it
            // attached only to the active session.
            RemoveSmartfoxSessionListeners(oldSession as PokerSession);
            AddSmartfoxSessionListeners(newSession as PokerSession);
        }

        private void OnSmartfoxEvent(State requestingState, string eventKey, object eventData)
        {
            if (eventKey == "ReturnedToLobby")
            {
                uberModeActivated = false;
            }
        }

        protected override AjaxRequest GetRequest()
        {
            return new UberGetStatusRequest();
        }

        /// <summary>
        /// Both flags must be present as bools before HandleSuccess reads them with GetBoolStrict.
        /// </summary>
        protected override bool ValidateResponse(AjaxResponse response)
        {
            return 
                response.responseData.KeyIsType<bool>(UberModeKey) &&
                response.responseData.KeyIsType<bool>(AuthedKey);
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            uberModeAvailable = response.responseData.GetBoolStrict(UberModeKey);
            authed = response.responseData.GetBoolStrict(AuthedKey);
            FinishInitialization(true, false);
        }

        protected override void HandleFailure(AjaxResponse response)
        {
            // Failure still finishes initialization, marked as unsuccessful.
            FinishInitialization(false, false);
        }

        public void JoinRoom(int maxPlayers, long smallBlind, long bigBlind, string speed, bool buyInAtMax)
        {
            PokerSession session = SmartfoxConnectionManager.instance.activeSession as PokerSession;
            if (session != null)
            {
                // The flag is set only when an active poker session exists, and before the join is
                // requested; without a session nothing happens.
                uberModeActivated = true;
                if (buyInAtMax)
                {
                    session.JoinRoomAndBuyInAtMax(maxPlayers, smallBlind, bigBlind, speed, null);
                }
                else
                {
                    session.JoinRoom(maxPlayers, smallBlind, bigBlind, speed, (SubGameConfig)null);
                }
            }
        }

        /// <summary>
        /// The returned handle only suppresses the callbacks: once it is canceled, a later response
        /// invokes neither callback, yet a successful one still clears authed.
        /// </summary>
        public ICancelable Deauth(Action successCallback, Action failureCallback)
        {
            var cancelable = new Handle();
            // Success is judged by response.success alone.
            new DeauthRequest().Send(response => response.success,
                response =>
                {
                    authed = false;
                    if (!cancelable.canceled)
                    {
                        if (successCallback != null)
                        {
                            successCallback();
                        }
                    }
                },
                response =>
                {
                    if (!cancelable.canceled)
                    {
                        if (failureCallback != null)
                        {
                            failureCallback();
                        }
                    }
                }
            );
            return cancelable;
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes from whichever session is active now, matching the listener attached on
            // the last session switch.
            SmartfoxConnectionManager.instance.newActiveSession -= OnNewSmartfoxSession;
            RemoveSmartfoxSessionListeners(SmartfoxConnectionManager.instance.activeSession as PokerSession);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Binds the single key "Activated" to the typed storage, so callers read and write one
        /// boolean.
        /// </summary>
        private sealed class UberModeActivatedStorage
        {
            private const string Key = "Activated";

            private readonly ITypedStorage<string, bool> storage;

            public UberModeActivatedStorage(ITypedStorage<string, bool> storage)
            {
                this.storage = storage;
            }

            public bool Get()
            {
                return storage.Get(Key);
            }

            public void Set(bool uberModeActivated)
            {
                storage.Set(Key, uberModeActivated);
            }
        }
    }
}
