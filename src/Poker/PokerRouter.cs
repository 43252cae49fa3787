using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Platform.Network;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Tracking.ZTrack.Tracker;
using Wellezo.Casino.Unity.Notifications;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Smartfox.States;
using Wellezo.Poker.StatTracking;
using Wellezo.Poker.Table;
using Wellezo.Poker.UI.Payments;
using Wellezo.Poker.UI.Screens;

namespace Wellezo.Poker
{
    /// <summary>
    /// The app-level router. It takes the player from a stored or new login to the right screen:
    /// the login screen while nobody is logged in; once the web login completes it loads the
    /// levers, creates the SmartFox session (PokerSession) for the user and logs it in, then the
    /// lobby or, for a table join, the table. It follows the session: table joins and find
    /// failures of the poker state machine, lost connections (reconnect banner and new sessions)
    /// and logouts. Screens and features register named destinations with it, and buttons,
    /// messages and deep links request them by name.
    /// </summary>
    public class PokerRouter : Singleton<PokerRouter>
    {
        public const string Channel = "PokerRouter";

        public const string LobbyScreenName = "LobbyScreen";
        public const string TableScreenName = "HoldemScreen";

        public const string UrlDestination = "url";
        public const string JoinJumpDestination = "JoinJump";
        public const string FindJumpFailedDestination = "FindJumpFailed";
        public const string FindShootoutFailedDestination = "FindShootoutFailed";
        public const string FindSitNGoFailedDestination = "FindSitNGoFailed";

        public const string ReconnectBannerName = "ReconnectBanner";
        public const string PurchaseConfirmationPopupName = "PurchaseConfirmation";

        private const string FindTableFailedTitleKey = "findtable.failed.title";
        private const string FindTableFailedBodyKey = "findtable.failed.body";
        private const string FindTableFailedButtonKey = "findtable.failed.button";
        private const string LoginFailedTitleKey = "login.failed.title";
        private const string LoginFailedBodyKey = "login.failed.body";

        /// <summary>
        /// What began the SmartFox session being created, as SmartfoxTracker reports it.
        /// </summary>
        public enum SessionSource
        {
            Source_ColdStart,
            Source_WarmStart,
            Source_AutoNetworkReconnect,
            Source_ManualNetworkReconnect,
            Source_LogoutLogin
        }

        public delegate void DestinationDelegate(string destination, object data);
        public delegate void NewSmartfoxSessionCreatedHandler();
        public delegate void SmartfoxSessionSourceChangedHandler(SessionSource source, double secondsSincePaused);
        public delegate void ReconnectStartingHandler(bool usingBanner);
        public delegate void ReconnectAttemptedHandler();
        public delegate void LeversLoadedHandler();

        /// <summary>
        /// A new session was made the active one and is about to log in.
        /// </summary>
        public event NewSmartfoxSessionCreatedHandler NewSmartfoxSessionCreated;

        /// <summary>
        /// Raised before NewSmartfoxSessionCreated with what began the session.
        /// </summary>
        public event SmartfoxSessionSourceChangedHandler SmartfoxSessionSourceChanged;

        /// <summary>
        /// The connection was lost and a reconnect begins; usingBanner tells whether the reconnect
        /// banner shows it.
        /// </summary>
        public event ReconnectStartingHandler ReconnectStarting;

        /// <summary>
        /// A reconnect attempt failed; the banner offers the next one.
        /// </summary>
        public event ReconnectAttemptedHandler ReconnectAttempted;

        /// <summary>
        /// The user's levers arrived after a login.
        /// </summary>
        public event LeversLoadedHandler leversLoaded;

        private readonly Dictionary<string, DestinationDelegate> destinations = new Dictionary<string, DestinationDelegate>();

        private User subscribedUser;
        private PokerSession session;
        private SessionSource nextSessionSource = SessionSource.Source_ColdStart;
        private bool hasCreatedSession;
        private bool isPermissionRefreshFlow;
        private bool isWaitingForPurchase;
        private Popup reconnectBanner;
        private DateTime pausedAt;
        private bool subscribedToBootstrap;
        private SmartfoxTracker smartfoxTracker;

        public PokerRouter()
        {
            CasinoApp.instance.userChanged += OnUserChanged;
            destinations[UrlDestination] = OpenUrl;
        }

        /// <summary>
        /// Where the current auth flow began (cold start, lobby button, sign out...).
        /// </summary>
        public AuthFlowTracker.AuthFlowSource authFlowSource { get; private set; }

        /// <summary>
        /// True from a lost connection until the reconnected session has rejoined its table or
        /// reached the lobby.
        /// </summary>
        public bool isReconnectInProgress { get; private set; }

        #region Start and login

        /// <summary>
        /// Logs the stored user back in. False, with nothing started, when there is no user or the
        /// user has no stored credentials to log in with.
        /// </summary>
        public bool RestoreUserSession(AuthFlowTracker.AuthFlowSource source)
        {
            User user = CasinoApp.instance.user;
            if (user == null || !user.CanRestore())
            {
                Singleton<Log>.instance.Channel(Channel, "RestoreUserSession: no user to restore, user={0}", user);
                return false;
            }

            authFlowSource = source;
            SubscribeToBootstrap();
            SubscribeToUser(user);
            user.LogIn();
            return true;
        }

        /// <summary>
        /// The login screen while nobody is logged in, the table while the session sits at one,
        /// the lobby otherwise.
        /// </summary>
        public void GoToAppropriateScreen()
        {
            ScreenManager.instance.RequestScreenAsync(GetAppropriateScreen());
        }

        public string GetAppropriateScreen()
        {
            User user = CasinoApp.instance.user;
            if (user == null || !user.IsLoggedIn())
            {
                return LoginScreen.Name;
            }

            PokerSession active = SmartfoxConnectionManager.instance.activeSession as PokerSession;
            PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
            if (active != null && active.roomId != active.lobbyId && tableFeature != null && tableFeature.table != null)
            {
                return TableScreenName;
            }
            return LobbyScreenName;
        }

        /// <summary>
        /// An auth flow begins at source: a sign out, or a login from the lobby (Facebook upgrade,
        /// secure guest). The next login is reported under it.
        /// </summary>
        public void BeginAuthFlow(AuthFlowTracker.AuthFlowSource source)
        {
            authFlowSource = source;
            AuthFlowTracker.instance.BeginAuthFlow(source);
            SubscribeToUser(CasinoApp.instance.user);
        }

        /// <summary>
        /// The player started a login (guest, secure guest or Facebook button); the user instance
        /// of that login is already set up.
        /// </summary>
        public void OnLoginInitiatedByUser()
        {
            SubscribeToBootstrap();
            SubscribeToUser(CasinoApp.instance.user);
        }

        public void LoginFacebookUser()
        {
            CasinoApp.instance.SetupUserInstance<FacebookUser>();
            OnLoginInitiatedByUser();
            CasinoApp.instance.user.LogIn();
        }

        /// <summary>
        /// The Facebook permission dialog is shown again: the logout and login it makes keep the
        /// session and the screen.
        /// </summary>
        public void OnFacebookPermissionRefreshFlowInitiatedByUser()
        {
            isPermissionRefreshFlow = true;
            SubscribeToUser(CasinoApp.instance.user);
        }

        private void SubscribeToUser(User user)
        {
            if (subscribedUser != null)
            {
                subscribedUser.loginCompleted -= OnLoginCompleted;
                subscribedUser.loginFailed -= OnLoginFailed;
                subscribedUser.logout -= OnLogout;
            }
            subscribedUser = user;
            if (subscribedUser != null)
            {
                subscribedUser.loginCompleted += OnLoginCompleted;
                subscribedUser.loginFailed += OnLoginFailed;
                subscribedUser.logout += OnLogout;
            }
        }

        private void OnUserChanged(User oldUser, User newUser)
        {
            if (oldUser != null && oldUser == subscribedUser)
            {
                SubscribeToUser(newUser);
            }
            // The stored user was dropped (sign out): nobody is logged in any more.
            if (newUser == null && oldUser != null && !isPermissionRefreshFlow)
            {
                EndUserSession();
            }
        }

        /// <summary>
        /// The web login is done: the user's levers load and the SmartFox session starts.
        /// </summary>
        private void OnLoginCompleted(User user)
        {
            if (isPermissionRefreshFlow)
            {
                isPermissionRefreshFlow = false;
                if (session != null && session.isLoggedIn)
                {
                    return;
                }
            }

            // The server asks for a new password first: the reset screen logs in again with it.
            Auth.PokerUserData userData = user.userData as Auth.PokerUserData;
            if (userData != null && userData.needsPasswordReset)
            {
                ScreenManager.instance.RequestScreenAsync(SecureGuestPasswordResetScreen.Name);
                return;
            }

            // The session (and with it the lobby, whose features the levers switch on) starts once
            // the levers are in.
            SessionSource source = hasCreatedSession ? SessionSource.Source_LogoutLogin : SessionSource.Source_ColdStart;
            CasinoApp.instance.features.Request<Wellezo.Casino.Config.GetLevers>(
                levers => { OnLeversLoaded(levers); CreateSmartfoxSession(source, 0.0); },
                () => { OnLeversFailed(); CreateSmartfoxSession(source, 0.0); },
                true);
        }

        private void OnLeversLoaded(Wellezo.Casino.Config.GetLevers levers)
        {
            // The store and its products need the user's levers (the sale items feature's switch).
            PurchaseManager.instance.OnLoginCompleted(CasinoApp.instance.user);
            // The asset bundles the post-login config (switched on by the levers) names load into the cache.
            CasinoApp.instance.features.Request<Wellezo.Casino.Unity.Config.PostAuthAppConfig>(config =>
                Wellezo.Casino.Unity.Assets.AssetBundleLoaderUnity5.instance.LoadAssetBundles(config.assetPath, config.bundleManifestPath, config.bundleVersionNumber));
            if (leversLoaded != null)
            {
                leversLoaded();
            }
            // The push registration reads the user's levers (the sender id) and the user's storage.
            CasinoNotificationManager.instance.RegisterForRemoteNotifications(CasinoNotificationWrappers.CasinoPushNotificationType.Alert
                | CasinoNotificationWrappers.CasinoPushNotificationType.Badge | CasinoNotificationWrappers.CasinoPushNotificationType.Sound);
        }

        private void OnLeversFailed()
        {
            Singleton<Log>.instance.Warning("PokerRouter: levers failed to load after login, keeping the levers already set");
            if (leversLoaded != null)
            {
                leversLoaded();
            }
        }

        private void OnLoginFailed(User user, int errorCode, CheckableDictionary result)
        {
            Singleton<Log>.instance.Channel(Channel, "Login failed, errorCode={0}", errorCode);
            isPermissionRefreshFlow = false;
            PopupFactory.instance.CreateOneButtonErrorPopup(LoginFailedTitleKey.ZLocalize(), LoginFailedBodyKey.ZLocalize());
            // A secure guest keeps the login form to try again.
            if (ScreenManager.instance.GetCurrentScreen() != SecureGuestLoginScreen.Name)
            {
                ScreenManager.instance.RequestScreenAsync(LoginScreen.Name);
            }
        }

        private void OnLogout(User user, User.LogoutReason reason)
        {
            if (reason == User.LogoutReason.PermissionRefreshFlow && isPermissionRefreshFlow)
            {
                return;
            }
            EndUserSession();
        }

        /// <summary>
        /// Nobody is logged in any more: the table and the SmartFox session go and the login
        /// screen shows.
        /// </summary>
        private void EndUserSession()
        {
            PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
            if (tableFeature != null)
            {
                tableFeature.TearDownTable();
            }
            DismissReconnectBanner();
            isReconnectInProgress = false;
            ReplaceSession(null);
            ScreenManager.instance.RequestScreenAsync(LoginScreen.Name);
        }

        #endregion

        #region SmartFox session

        /// <summary>
        /// Makes a new PokerSession for the logged-in user the active one and logs it in: the
        /// server list, the socket and the login packet follow (PokerSession.LogIn).
        /// </summary>
        private void CreateSmartfoxSession(SessionSource source, double secondsSincePaused)
        {
            hasCreatedSession = true;
            // The tracker times each session's stages from the events below.
            if (smartfoxTracker == null)
            {
                smartfoxTracker = new SmartfoxTracker();
                smartfoxTracker.RegisterEventListeners();
            }
            if (SmartfoxSessionSourceChanged != null)
            {
                SmartfoxSessionSourceChanged(source, secondsSincePaused);
            }

            PokerSession newSession = new PokerSession();
            ReplaceSession(newSession);

            if (NewSmartfoxSessionCreated != null)
            {
                NewSmartfoxSessionCreated();
            }

            newSession.LogIn(new Login(), PokerSession.Zone);
        }

        private void ReplaceSession(PokerSession newSession)
        {
            PokerSession oldSession = session;
            if (oldSession != null)
            {
                oldSession.loggedIn -= OnSessionLoggedIn;
                oldSession.disconnected -= OnSessionDisconnected;
                oldSession.loginFailed -= OnSessionFailed;
                if (oldSession.stateMachine != null)
                {
                    oldSession.stateMachine.globalEventHandler -= OnPokerEvent;
                }
            }

            session = newSession;
            if (session != null)
            {
                session.loggedIn += OnSessionLoggedIn;
                session.disconnected += OnSessionDisconnected;
                session.loginFailed += OnSessionFailed;
                session.stateMachine.globalEventHandler += OnPokerEvent;
            }

            // The manager activates the new session (its state machine enters the lobby state) and
            // disposes the old one.
            SmartfoxConnectionManager.instance.activeSession = session;
        }

        private void OnSessionLoggedIn()
        {
            Singleton<Log>.instance.Channel(Channel, "SmartFox session logged in");
            DismissReconnectBanner();
        }

        /// <summary>
        /// The session could not log in (no server list, no server, or the server refused the
        /// login): a reconnect attempt counts as failed; a fresh login shows the error and goes
        /// back to the login screen.
        /// </summary>
        private void OnSessionFailed(string errorMessage)
        {
            if (isReconnectInProgress)
            {
                if (ReconnectAttempted != null)
                {
                    ReconnectAttempted();
                }
                return;
            }
            PopupFactory.instance.CreateOneButtonErrorPopup(LoginFailedTitleKey.ZLocalize(), errorMessage);
            ScreenManager.instance.RequestScreenAsync(LoginScreen.Name);
        }

        /// <summary>
        /// A connection lost by anything but a deliberate close starts a reconnect at once, with
        /// the reconnect banner up until the session is back.
        /// </summary>
        private void OnSessionDisconnected(DisconnectReason reason, Exception error)
        {
            if (reason == DisconnectReason.Graceful)
            {
                return;
            }
            Singleton<Log>.instance.Channel(Channel, "SmartFox session lost, reason={0}", reason);
            if (isReconnectInProgress)
            {
                if (ReconnectAttempted != null)
                {
                    ReconnectAttempted();
                }
                return;
            }
            BeginReconnect(SessionSource.Source_AutoNetworkReconnect, 0.0);
        }

        /// <summary>
        /// The player (or the banner's timer) asks for another reconnect attempt.
        /// </summary>
        public void StartNetworkReconnect()
        {
            if (CasinoApp.instance.user == null || !CasinoApp.instance.user.IsLoggedIn())
            {
                Singleton<Log>.instance.Warning("PokerRouter.StartNetworkReconnect: no logged in user, going to the login screen");
                ScreenManager.instance.RequestScreenAsync(LoginScreen.Name);
                return;
            }
            isReconnectInProgress = true;
            CreateSmartfoxSession(SessionSource.Source_ManualNetworkReconnect, 0.0);
        }

        private void BeginReconnect(SessionSource source, double secondsSincePaused)
        {
            isReconnectInProgress = true;
            if (ReconnectStarting != null)
            {
                ReconnectStarting(true);
            }
            ShowReconnectBanner();
            CreateSmartfoxSession(source, secondsSincePaused);
        }

        private void ShowReconnectBanner()
        {
            if (reconnectBanner != null)
            {
                return;
            }
            PopupFactory.instance.CreateBanner(ReconnectBannerName, banner =>
            {
                reconnectBanner = banner == null ? null : banner.GetComponent<Popup>();
                if (!isReconnectInProgress)
                {
                    DismissReconnectBanner();
                }
            });
        }

        private void DismissReconnectBanner()
        {
            if (reconnectBanner != null)
            {
                Popup banner = reconnectBanner;
                reconnectBanner = null;
                banner.Dismiss();
            }
        }

        private void SubscribeToBootstrap()
        {
            if (subscribedToBootstrap || !Bootstrap.doesInstanceExist)
            {
                return;
            }
            subscribedToBootstrap = true;
            Bootstrap.instance.AppPaused += OnAppPaused;
            Bootstrap.instance.AppResumed += OnAppResumed;
        }

        private void OnAppPaused()
        {
            pausedAt = DateTime.UtcNow;
        }

        /// <summary>
        /// Back from the background with a logged-in user whose connection died meanwhile: a new
        /// session (warm start).
        /// </summary>
        private void OnAppResumed()
        {
            double secondsSincePaused = (DateTime.UtcNow - pausedAt).TotalSeconds;
            User user = CasinoApp.instance.user;
            if (user == null || !user.IsLoggedIn() || session == null || session.isConnected || isReconnectInProgress)
            {
                return;
            }
            BeginReconnect(SessionSource.Source_WarmStart, secondsSincePaused);
        }

        #endregion

        #region Poker state machine events

        /// <summary>
        /// Sees every event of the session's poker state machine and acts on the outcomes that no
        /// state handles: logged in, table joined, find failed, back in the lobby.
        /// </summary>
        private void OnPokerEvent(Wellezo.Casino.StateMachine.State requestingState, string eventKey, object eventData)
        {
            // A login while a table is being looked for is the move to another server, and a lobby
            // join then is the step on the way (a shootout's play again leaves the table for the
            // lobby and looks for the next table on its joinOK); the search goes on and ends at the table.
            if ((eventKey == PokerStateMachine.LoggedIn || eventKey == PokerStateMachine.ReturnedToLobby) && requestingState is FindingTableState)
            {
                return;
            }
            RouteSfxEvent(eventKey, eventData);
        }

        /// <summary>
        /// Events that no state of a SmartFox state machine handled.
        /// </summary>
        public void UnhandledSfxEvent(Wellezo.Casino.StateMachine.State requestingState, string eventKey, object eventData)
        {
            if (!RouteSfxEvent(eventKey, eventData))
            {
                Singleton<Log>.instance.Channel(Channel, "Unhandled SFX event={0} in state={1}", eventKey, requestingState == null ? "none" : requestingState.name);
            }
        }

        private bool RouteSfxEvent(string eventKey, object eventData)
        {
            switch (eventKey)
            {
                case PokerStateMachine.LoggedIn:
                    OnPokerLoggedIn(eventData as LogOk);
                    return true;

                case PokerStateMachine.JoinedNormalTable:
                    isReconnectInProgress = false;
                    JoinTable(GetMaxPlayers(eventData));
                    return true;

                case PokerStateMachine.JoinedJumpTable:
                    isReconnectInProgress = false;
                    RequestDestination(JoinJumpDestination, eventData);
                    return true;

                case PokerStateMachine.JumpBustOut:
                case PokerStateMachine.JumpIdleKick:
                case PokerStateMachine.JumpSitFailure:
                    RequestDestination(eventKey, eventData);
                    return true;

                case PokerStateMachine.FindTableFailure:
                    OnFindTableFailure(eventData as CheckableDictionary);
                    return true;

                case PokerStateMachine.ReturnedToLobby:
                    isReconnectInProgress = false;
                    PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
                    if (tableFeature != null)
                    {
                        tableFeature.TearDownTable();
                    }
                    ScreenManager.instance.RequestScreenAsync(LobbyScreenName);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Logged in to the game server: the lobby, unless the server holds a seat to return to
        /// (the rejoin then takes the player to the table).
        /// </summary>
        private void OnPokerLoggedIn(LogOk logOk)
        {
            if (logOk != null && logOk.rejoinRoom != -1)
            {
                return;
            }
            if (isReconnectInProgress)
            {
                isReconnectInProgress = false;
                PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
                if (tableFeature != null)
                {
                    tableFeature.TearDownTable();
                }
            }
            if (ScreenManager.instance.GetCurrentScreen() != LobbyScreenName)
            {
                ScreenManager.instance.RequestScreenAsync(LobbyScreenName);
            }
        }

        private static int GetMaxPlayers(object eventData)
        {
            CheckableDictionary data = eventData as CheckableDictionary;
            return data == null ? TableConfiguration.DefaultNumberOfSeats : data.GetInt(TableConfiguration.NumberOfSeatsKey, TableConfiguration.DefaultNumberOfSeats);
        }

        /// <summary>
        /// A table was joined and set up: the table screen loads (unless it shows already).
        /// </summary>
        public void JoinTable(int maxPlayers)
        {
            Singleton<Log>.instance.Channel(Channel, "JoinTable maxPlayers={0}", maxPlayers);
            if (!ScreenManager.instance.AtTableScreen())
            {
                ScreenManager.instance.RequestScreenAsync(TableScreenName);
            }
        }

        /// <summary>
        /// Jump, shootout and sit and go searches have their own failure destinations; any other
        /// search shows the plain failure popup.
        /// </summary>
        private void OnFindTableFailure(CheckableDictionary data)
        {
            string requestEvent = data == null ? null : data.GetString(PokerStateMachine.EventNameKey, null);
            string reason = data == null ? null : data.GetString(FindingTableState.FailureReasonKey, null);

            string destination = null;
            switch (requestEvent)
            {
                case PokerStateMachine.FindJump:
                    destination = FindJumpFailedDestination;
                    break;
                case PokerStateMachine.FindShootout:
                    destination = FindShootoutFailedDestination;
                    break;
                case PokerStateMachine.FindSitNGo:
                    destination = FindSitNGoFailedDestination;
                    break;
            }

            if (destination != null && IsDestinationValid(destination))
            {
                RequestDestination(destination, reason);
            }
            else
            {
                ShowFindTableFailurePopup(reason);
            }
        }

        #endregion

        #region Destinations

        /// <summary>
        /// Registers the handler for a destination name, replacing any earlier one.
        /// </summary>
        public void AddDestination(string destination, DestinationDelegate handler)
        {
            if (string.IsNullOrEmpty(destination) || handler == null)
            {
                Singleton<Log>.instance.Error("PokerRouter.AddDestination called with invalid destination={0}", destination);
                return;
            }
            destinations[destination] = handler;
        }

        public void RemoveDestination(string destination)
        {
            if (!string.IsNullOrEmpty(destination))
            {
                destinations.Remove(destination);
            }
        }

        public bool IsDestinationValid(string destination)
        {
            return !string.IsNullOrEmpty(destination) && destinations.ContainsKey(destination);
        }

        /// <summary>
        /// Runs the handler registered for the destination with the data. A destination nobody
        /// registered that names a screen goes to that screen; anything else is logged.
        /// </summary>
        public void RequestDestination(string destination, object data = null)
        {
            if (string.IsNullOrEmpty(destination))
            {
                Singleton<Log>.instance.Error("PokerRouter.RequestDestination called with an empty destination");
                return;
            }

            DestinationDelegate handler;
            if (destinations.TryGetValue(destination, out handler))
            {
                handler(destination, data);
                return;
            }

            if (destination == LobbyScreenName || destination == LoginScreen.Name)
            {
                ScreenManager.instance.RequestScreenAsync(destination);
                return;
            }

            Singleton<Log>.instance.Warning("PokerRouter.RequestDestination: no handler for destination={0}", destination);
        }

        private void OpenUrl(string destination, object data)
        {
            string url = data as string;
            if (string.IsNullOrEmpty(url))
            {
                Singleton<Log>.instance.Error("PokerRouter.OpenUrl called without a url");
                return;
            }
            Application.OpenURL(url);
        }

        #endregion

        #region Popups

        /// <summary>
        /// Tells the player no table could be found; reason is a localization key or the server's
        /// own text.
        /// </summary>
        public void ShowFindTableFailurePopup(string reason)
        {
            string body = string.IsNullOrEmpty(reason) ? FindTableFailedBodyKey.ZLocalize() : reason.ZLocalize();
            PopupFactory.instance.CreateOneButtonErrorPopup(FindTableFailedTitleKey.ZLocalize(), body, FindTableFailedButtonKey.ZLocalize(), null);
        }

        /// <summary>
        /// Covers the screen while a purchase runs; the cover goes when the purchase completes,
        /// fails or is cancelled.
        /// </summary>
        public void ShowPurchaseInProgressPopup()
        {
            PopupFactory.instance.CreateAndShowLoadingOverlay();
            if (isWaitingForPurchase)
            {
                return;
            }
            isWaitingForPurchase = true;
            PurchaseManager.instance.purchaseCompleted += OnPurchaseCompleted;
            PurchaseManager.instance.purchaseFailed += OnPurchaseFailed;
            PurchaseManager.instance.purchaseCanceled += OnPurchaseEnded;
            PurchaseManager.instance.purchaseFailedPreAppStore += OnPurchaseFailedPreAppStore;
            PurchaseManager.instance.purchaseVerificationFailed += OnPurchaseVerificationFailed;
        }

        public void ShowPurchaseConfirmationPopup(long amount, long quantity, long loyaltyPoints, PurchaseableItem.ProductType productType)
        {
            PopupFactory.instance.CreatePopup(PurchaseConfirmationPopupName, popup =>
            {
                PurchaseConfirmation confirmation = popup == null ? null : popup.GetComponentInChildren<PurchaseConfirmation>();
                if (confirmation == null)
                {
                    Singleton<Log>.instance.Error("PokerRouter.ShowPurchaseConfirmationPopup: popup has no PurchaseConfirmation");
                    return;
                }
                confirmation.PopulateConfirmationPopup(amount, quantity, loyaltyPoints, productType);
            }, true);
        }

        private void OnPurchaseCompleted(long chipAmount, long goldAmount, long loyaltyPoints, long quantity, PurchaseableItem.ProductType productType, string purchaseItemId, PurchaseableItem item)
        {
            OnPurchaseEnded(item);
        }

        private void OnPurchaseFailed(PurchaseableItem item, string message, Dictionary<string, string> failureDetails)
        {
            OnPurchaseEnded(item);
        }

        private void OnPurchaseFailedPreAppStore(PurchaseableItem item, string message)
        {
            OnPurchaseEnded(item);
        }

        private void OnPurchaseVerificationFailed(PurchaseableItem item, string message)
        {
            OnPurchaseEnded(item);
        }

        private void OnPurchaseEnded(PurchaseableItem item)
        {
            isWaitingForPurchase = false;
            PurchaseManager.instance.purchaseCompleted -= OnPurchaseCompleted;
            PurchaseManager.instance.purchaseFailed -= OnPurchaseFailed;
            PurchaseManager.instance.purchaseCanceled -= OnPurchaseEnded;
            PurchaseManager.instance.purchaseFailedPreAppStore -= OnPurchaseFailedPreAppStore;
            PurchaseManager.instance.purchaseVerificationFailed -= OnPurchaseVerificationFailed;
            PopupFactory.instance.DestroyLoadingOverlay();
        }

        #endregion
    }
}
