/*
 * Runs scene-based screen changes: RequestScreenAsync records the from and to names and starts
 * RequestScreen, which shows the loading overlay, pushes history and hands off to
 * TransitionToScreen. That coroutine loads the scene or releases a preloaded one, finds the new
 * IScreen and runs its Load. OnScreenLoadedHandler then starts both screens' transitions, and
 * FinishedTransitions completes the change once no registered transitions remain. isScreenLoading
 * refuses overlapping requests unless forceRoute is set, and activeTransitionToScreenCount decides
 * when the overlay may be hidden. Per-screen load counts are read lazily from LocalStorage and
 * written back in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Wellezo.Casino.Config;
using Wellezo.Casino.Performance;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.Transition;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Poker.UI.Screens;

namespace Wellezo.Casino.Unity.UI
{
    public class ScreenManager : BehaviorSingleton<ScreenManager>
    {
        #region Constants

        public const string ScreenManagerChannel            = "ScreenManager";

        /// <summary>
        /// Prefix of the LocalStorage keys holding per-screen load counts, for example
        /// "screenload.LobbyScreen".
        /// </summary>
        private const string ScreenLoadPrefix               = "screenload.";
        /// <summary>
        /// Starting value of both fromScreen and toScreen; when it is on top of the history, an
        /// overlapping load is logged only as a warning.
        /// </summary>
        private const string InitialScreenName              = "Bootstrap";

        #endregion

        #region Internal variables

        /// <summary>
        /// Maps the name in each type's ScreenNameAttribute to that type; built in Awake.
        /// </summary>
        private Dictionary<string, Type>        types;

        /// <summary>
        /// incomingScreen is the screen being loaded; FinishedTransitions moves it into
        /// outgoingScreen, which therefore holds the current screen between loads.
        /// </summary>
        private IScreen                         incomingScreen;
        private IScreen                         outgoingScreen;
        private GameObject                      incomingScreenObject;
        /// <summary>
        /// Set by RequestPreviousScreen so RequestScreen skips the history push; cleared in
        /// FinishedTransitions.
        /// </summary>
        private bool                            isBackTransition;
        /// <summary>
        /// Scene load in flight, either a held preload from PreloadLevel or one started by
        /// TransitionToScreen; asyncScreen holds the scene name it was started for.
        /// </summary>
        private AsyncOperation                  asyncOperation;
        private string                          asyncScreen;
        /// <summary>
        /// Screen changes started but not yet completed or canceled; FinishedTransitions hides the
        /// overlay only while this count is exactly 1.
        /// </summary>
        private int                             activeTransitionToScreenCount;
        private bool                            didLogBootstrapTime         = false;
        /// <summary>
        /// Times a whole screen change from RequestScreenAsync to FinishedTransitions; a new
        /// request first closes and logs the previous one.
        /// </summary>
        private Casino.Performance.ManualMarker currentScreenMarker          = null;

        #endregion

        #region Transition variables

        /// <summary>
        /// Transitions the current change waits for; FinishedTransitions starts once this set is
        /// empty.
        /// </summary>
        private HashSet<Transition.Transition>  transitionsToFinish;

        #endregion

        #region Screen history and tracking variables

        /// <summary>
        /// Names of the scenes left by forward navigation; RequestPreviousScreen pops from it and
        /// CancelScreenLoad removes the newest entry.
        /// </summary>
        private Stack<string>                   screenHistory;
        /// <summary>
        /// Load counts for this session, seeded from storage on first use of each screen.
        /// </summary>
        private Dictionary<string, long>        screenLoadCount;

        #endregion

        #region Screen history and tracking properties

        /// <summary>
        /// toScreen changes when a request is accepted, so during a load it already names the
        /// target; GetCurrentScreen and GetLastRequestedScreen both return it.
        /// </summary>
        public string toScreen { get; private set; }
        public string fromScreen { get; private set; }
        public bool isScreenLoading { get; private set; }

        #endregion

        #region Public events

        public event ScreenTransition       onScreenTransition;
        public event ScreenLoad             onScreenLoaded;
        public event ScreenLoadFailed       onScreenLoadFailed;
        
        #endregion

        #region Public delegates

        public delegate void                ScreenTransition(string fromScreen, string toScreen);
        public delegate void                ScreenLoad(string screenName, bool loadSuccess);
        public delegate void                ScreenLoadFailed(string screenName);

        #endregion

        #region MonoBehaviours

        public void Awake()
        {
            // Both names start as Bootstrap, so the first accepted request records Bootstrap as
            // fromScreen.
            this.fromScreen          = InitialScreenName;
            this.toScreen            = InitialScreenName;

            this.isBackTransition   = false;
            this.isScreenLoading    = false;

            this.transitionsToFinish    = new HashSet<Transition.Transition>();

            this.screenHistory      = new Stack<string>();
            this.screenLoadCount    = new Dictionary<string, long>();

            // If two types carry the same screen name, the one enumerated last wins.
            IEnumerable<Type> screenTypes       = Reflection.GetTypesWithAttribute<ScreenNameAttribute>(Reflection.GetExecutingAssembly());
            this.types                          = new Dictionary<string, Type>();
            foreach (Type screenType in screenTypes)
            {
                var screenAttribute             = Reflection.GetTypeAttribute<ScreenNameAttribute>(screenType);
                var screenKey                   = screenAttribute.name;
                this.types[screenKey]           = screenType;
            }
        }
        
        public void OnDestroy()
        {
            // Cancels pending invokes from this object, such as the next-frame asset unload queued
            // by FinishedTransitions.
            CasinoUtility.CancelInvokeByRequester(this);

            onScreenTransition      = null;
            onScreenLoaded          = null;

            // Counts reach storage only here, under the same "screenload." keys that
            // ReadScreenLoadCountFromStorage reads.
            if (LocalStorage.IsInstanceValid())
            {
                var localStorage = LocalStorage.instance;
                foreach (KeyValuePair<string, long> screenKeyCountPair in this.screenLoadCount)
                {
                    string key = string.Format("{0}{1}", ScreenLoadPrefix, screenKeyCountPair.Key);
                    localStorage.SetLong(key, screenKeyCountPair.Value);
                }
                localStorage.Save();
            }
        }

        #endregion

        #region Coroutines

        /// <summary>
        /// Carries out an accepted request in order: overlay, preload handling, cleanup, overlap
        /// check, history, overlay again, then the transition; forceRoute lets it continue while
        /// another load is running.
        /// </summary>
        private IEnumerator RequestScreen(string toScreen, string sceneName, bool forceRoute)
        {
            Log.instance.Channel(ScreenManagerChannel, "Request for screenId={0}, sceneName={1}", toScreen, sceneName);

            if (string.IsNullOrEmpty(sceneName) || string.IsNullOrEmpty(toScreen))
            {
                Log.instance.Error("ScreenManager.RequestScreen() encountered invalid parameters, toScreen={0}, sceneName={1}", toScreen, sceneName);
                yield break;
            }

            // A LoadingScreen request only raises the overlay and does not reach
            // TransitionToScreen below.
            bool isLoadingScreen = toScreen.Equals("LoadingScreen");
            if (isLoadingScreen && !IsShowingLoadingScreen())
            {
                Log.instance.Channel(ScreenManagerChannel, "Requested transition to loading screen, showing it");
                yield return StartCoroutine(ShowLoadingScreen());
            }

            // If we've preloaded a level and we're going elsewhere, let it activate and drop it.
            // This conditional on the extra screen name variable is necessary so that when
            // we've hit the target level and navigate within it (preload request home, when we're
            // at Bootstrap), that we keep the preloaded scene.
            if (asyncOperation != null && asyncScreen != toScreen)
            {
                asyncOperation.allowSceneActivation = true;
                asyncOperation = null;
            }

            // Pooled prefabs and unused assets are released before the next scene loads.
            PrefabPoolManager.instance.CleanAllPools();
            AssetManager.instance.UnloadUnusedAssets();

            CrashReporter.instance.LeaveBreadcrumb(toScreen);

            // Refused before isScreenLoading or the history change, so the running load is left
            // intact; RequestScreenAsync has already left fromScreen and toScreen unchanged for
            // this case.
            if(isScreenLoading
                && !forceRoute)
            {
                if(screenHistory != null && screenHistory.Count > 0)
                {
                    if(screenHistory.Peek() == ScreenManager.InitialScreenName)
                    {
                        Log.instance.Warning("Attempting to load multiple screens: first screen={0}, second screen={1}", screenHistory.Peek(), toScreen);
                    }
                    else
                    {
                        Log.instance.Error("Attempting to load multiple screens: first screen={0}, second screen={1}", screenHistory.Peek(), toScreen);
                    }
                    
                }
                else
                {
                    Log.instance.Error("Attempting to load multiple screens: first screen={0}, second screen={1}", "unknown", toScreen);
                }

                yield break;
            }

            isScreenLoading = true;

            if (!this.isBackTransition)
            {
                // Records the active scene being left rather than fromScreen; back transitions
                // skip this so that going back does not add the screen being left.
                screenHistory.Push(SceneManager.GetActiveScene().name);
            }

            if (!IsShowingLoadingScreen())
            {
                if (!isLoadingScreen)
                {
                    // The overlay is skipped only when an incoming screen object exists and is
                    // named sceneName.
                    if(null == incomingScreenObject
                        || (incomingScreenObject && !sceneName.Equals(incomingScreenObject.name)))
                    {
                        Log.instance.Channel(ScreenManagerChannel, "Loading screen not visible, showing it");
                        yield return StartCoroutine(ShowLoadingScreen());
                    }
                }
            }
            
            // Now change the screen
            if (!isLoadingScreen
                && toScreen != asyncScreen)
            {
                // When toScreen equals the scene name held by a preload, no transition is started
                // here.
                Log.instance.Channel(ScreenManagerChannel, "Transitioning from={0} to screenId={1}, sceneName={2}", fromScreen, toScreen, sceneName);
                yield return StartCoroutine(TransitionToScreen(toScreen, sceneName));
            }
        }
        
        /// <summary>
        /// The scene loads in the background but does not activate until allowSceneActivation is
        /// set, either by RequestScreen when going elsewhere or by TransitionToScreen.
        /// </summary>
        public void PreloadLevel(string sceneName)
        {
            Log.instance.Channel(ScreenManagerChannel, "Preloading level {0}", sceneName);
            asyncOperation = SceneManager.LoadSceneAsync(sceneName);
            asyncScreen = sceneName;
            asyncOperation.allowSceneActivation = false;
        }

        private IEnumerator TransitionToScreen(string toScreen, string sceneName)
        {
            if (string.IsNullOrEmpty(toScreen) || string.IsNullOrEmpty(sceneName))
            {
                yield break;
            }

            // Counted before any wait; after this point the count is released by the failure path
            // below, by Load's cancel callback or at the end of FinishedTransitions.
            ActiveTransitionToScreenStarted();

            if (!toScreen.Equals("LoadingScreen"))
            {
                if(onScreenTransition != null)
                {
                    Log.instance.Channel(ScreenManagerChannel, "TransitionToScreen: onScreenTransition fromScreen={0} toScreen={1}", fromScreen, toScreen);
                    onScreenTransition(fromScreen, toScreen);
                }
                
                // Update screen load count
                if (!screenLoadCount.ContainsKey(toScreen))
                {
                    // Seeds the count from storage the first time it is used this session; a
                    // stored 4 becomes 5 after the increment.
                    ReadScreenLoadCountFromStorage(toScreen);
                }
                ++screenLoadCount[toScreen];
            }

            // LoadSceneAsync's default single mode unloads the current scenes, so the outgoing
            // screen is kept to run DoTransitionOff and is destroyed later by FinishedTransitions.
            DontDestroyOnLoad(outgoingScreen);
            // Only the screen itself is kept: the objects of its scene go with the load, before
            // the incoming scene's objects start, as a scene's objects that are not kept do.
            if (outgoingScreen != null)
            {
                foreach (Transform child in outgoingScreen.transform)
                {
                    Destroy(child.gameObject);
                }
            }
            // Measures only the scene load itself, separately from currentScreenMarker.
            ManualMarker newScreenLoadMarker = new ManualMarker(sceneName + "_SceneLoad", Marker.Lifetime.Global);
            newScreenLoadMarker.StartTimer();
            // Wait until scene is done loading
            if (asyncOperation == null)
            {
                // No preloaded screen, load it asynchronously
                asyncOperation = SceneManager.LoadSceneAsync(sceneName);
                asyncScreen = sceneName;
            }
            else
            {
                Log.instance.Channel(ScreenManagerChannel, "Allowing preload screen to complete activation");
                // Allowing activation lets the held preload finish, so the yield below can
                // complete.
                asyncOperation.allowSceneActivation = true;
            }
            // Yielding an AsyncOperation resumes once the scene has loaded and activated.
            yield return asyncOperation;
            newScreenLoadMarker.StopTimer();
            newScreenLoadMarker.Dispose();

            incomingScreenObject                    = GetScreenObject(toScreen);
            // Load will never run here, so the screen being left stays the current one, the overlay
            // is hidden and the count released directly.
            if (!SetIncomingScreen(toScreen))
            {
                // Reverting toScreen lets a later request for the same screen pass
                // RequestScreenAsync's same-screen check.
                this.toScreen = fromScreen;
                yield return StartCoroutine(HideLoadingScreen());
                isScreenLoading = false;
                ActiveTransitionToScreenCompleted();
                yield break;
            }

            // OnScreenLoadedHandler continues the change, and the count release is passed as the
            // cancel callback so that a canceled load frees its slot.
            yield return StartCoroutine(incomingScreen.Load(incomingScreenObject, OnScreenLoadedHandler, ActiveTransitionToScreenCompleted));
        }

        private bool SetIncomingScreen(string toScreen)
        {
            Log.instance.Channel(ScreenManagerChannel, "SetIncomingScreen screenId={0}", toScreen);

            // With no screen object in the loaded scene the caller reverts the change.
            if (incomingScreenObject == null)
                return false;

            var screenScript                        = incomingScreenObject.GetComponent<IScreen>() as IScreen;
            Log.instance.Channel(ScreenManagerChannel, "SetIncomingScreen screenScript={0}", screenScript);

            if (screenScript == null)
            {
                Log.instance.Error("Screen not found on screen object for screen={0}", toScreen);
                return false;
            }
            
            incomingScreen                          = screenScript;
            return true;
        }
        
        /// <summary>
        /// Returns the first IScreen found that is neither the LoadingScreen nor the outgoing screen,
        /// which is kept alive through the load; screenId plays no part in the match.
        /// </summary>
        private GameObject GetScreenObject(string screenId)
        {
            var screens                             = GameObject.FindObjectsOfType<IScreen>();

            if (screens == null)
                return null;

            foreach (var screen in screens)
            {
                if (!(screen is LoadingScreen) && screen != outgoingScreen)
                {
                    return screen.gameObject;
                }
            }
            return null;
        }

        private void OnScreenLoadedHandler()
        {
            // Both transitions start before the pending-transition check below, so any transition
            // registered during these calls holds off finishing.
            incomingScreen.DoTransitionOn();
            if(outgoingScreen != null)
            {
                outgoingScreen.DoTransitionOff();
            }
            
            // With no registered transitions pending, finishing starts at once; otherwise the
            // last transition to unregister starts it.
            if(transitionsToFinish.Count == 0)
            {
                StartCoroutine(FinishedTransitions());
            }
            
            // The scene has activated, so the operation is dropped; asyncScreen is cleared only
            // when it equals the current screen name.
            asyncOperation                          = null;
            if(ScreenManager.instance.GetCurrentScreen() == asyncScreen)
            {
                asyncScreen = null;
            }
        }

        private IEnumerator ShowLoadingScreen()
        {
            Log.instance.Channel(ScreenManagerChannel, "ShowLoadingScreen called");
            // Showing and hiding do nothing when the overlay is already in the wanted state.
            if (IsShowingLoadingScreen())
            {
                Log.instance.Channel(ScreenManagerChannel, "Loading screen already up, ignoring");
                yield break;
            }

            if (loadingScreen != null)
            {
                // A display controller animates the change and is waited for; without one the
                // object is simply activated.
                LoadingScreenDisplayController controller = loadingScreen.GetComponent<LoadingScreenDisplayController>();
                if (controller != null)
                {
                    yield return StartCoroutine(controller.Show());
                }
                else
                {
                    loadingScreen.SetActive(true);
                }
            }
        }

        private IEnumerator HideLoadingScreen()
        {
            Log.instance.Channel(ScreenManagerChannel, "HideLoadingScreen called");
            if (!IsShowingLoadingScreen())
            {
                Log.instance.Channel(ScreenManagerChannel, "Loading screen not up, ignoring");
                yield break;
            }

            if (loadingScreen != null)
            {
                LoadingScreenDisplayController controller = loadingScreen.GetComponent<LoadingScreenDisplayController>();
                if (controller != null)
                {
                    yield return StartCoroutine(controller.Hide());
                }
                else
                {
                    loadingScreen.SetActive(false);
                }
            }
        }

        private IEnumerator FinishedTransitions()
        {
            yield return null;  // required in case this is called directly
            
            this.isBackTransition = false;
            
            // Transitions may have registered during the frame waited above; the done callbacks
            // then are skipped, but the rest of this method still runs.
            if(this.transitionsToFinish.Count == 0)
            {
                if(outgoingScreen != null)
                {
                    outgoingScreen.OnDoneTransitioningOff();
                }
                
                if(incomingScreen != null)
                {
                    incomingScreen.OnDoneTransitioningOn();
                }
            }

            // Unity's bool conversion skips an outgoing screen that is null or already destroyed.
            if (outgoingScreen)
            {
                Log.instance.Channel(ScreenManagerChannel, "Removing outgoing screen " + outgoingScreen.gameObject.name);
                Destroy(outgoingScreen.gameObject);
            }

            // Destroy takes effect at the end of the frame, so the unload waits a frame and can
            // include the outgoing screen's assets.
            CasinoUtility.InvokeOnNextFrame(this, () => { AssetManager.instance.UnloadUnusedAssets(); });

            if (incomingScreen != null
                && incomingScreen.loadFailed)
            {
                if (onScreenLoadFailed != null)
                {
                    onScreenLoadFailed(toScreen);
                }
            }
            
            if(incomingScreen == null
                || !incomingScreen.doesControlLoadingScreen)
            {
                // A count of 1 means this is the only change in flight; with a second request
                // running the count is 2 and the overlay stays up.
                if(this.activeTransitionToScreenCount == 1)
                {
                    Log.instance.Channel(ScreenManagerChannel, "Finished all transitions, disabling loading screen");
                    yield return StartCoroutine(HideLoadingScreen());
                }
            }

            // The loaded screen becomes the one the next change transitions off.
            outgoingScreen          = incomingScreen;
            isScreenLoading         = false;

            // Raised only on success, so loadSuccess is true whenever it is called here; failures
            // go to onScreenLoadFailed above.
            if(onScreenLoaded != null
                && !outgoingScreen.loadFailed)
            {
                onScreenLoaded(toScreen, !outgoingScreen.loadFailed);
            }

            if (currentScreenMarker != null)
            {
                currentScreenMarker.StopTimer();
                Log.instance.Channel("Benchmark", "{0} = {1} MS", currentScreenMarker.name, currentScreenMarker.elapsedTime);
                currentScreenMarker.Dispose();
                currentScreenMarker = null;
            }

            // Released last, after the overlay check above that depends on this change still being
            // counted.
            ActiveTransitionToScreenCompleted();
        }

        #endregion

        #region Screen load helper methods

        /// <summary>
        /// Reads the stored count for one screen into screenLoadCount; an empty id or a missing
        /// LocalStorage leaves the dictionary unchanged.
        /// </summary>
        private void ReadScreenLoadCountFromStorage(string screenId)
        {
            if (string.IsNullOrEmpty(screenId))
            {
                return;
            }

            var localStorage = LocalStorage.instance;
            if(localStorage == null)
            {
                return;
            }

            string key = string.Format("{0}{1}", ScreenLoadPrefix, screenId);
            // A missing key reads as 0 through the default argument.
            this.screenLoadCount[screenId] = localStorage.GetLong(key, 0);
        }

        #endregion

        #region Public methods

        public string GetLastRequestedScreen()
        {
            return this.toScreen;
        }
        
        public void SetLoadingScreenObject( GameObject newLoadingScreen )
        {
            // Kept across scene loads, because transitions load scenes in single mode.
            loadingScreen           = newLoadingScreen;
            DontDestroyOnLoad( loadingScreen );
        }

        private void ActiveTransitionToScreenStarted()
        {
            ++this.activeTransitionToScreenCount;
        }
        
        private void ActiveTransitionToScreenCompleted()
        {
            // Clamped at zero: an extra completion is logged instead of driving the count
            // negative.
            if(this.activeTransitionToScreenCount > 0)
            {
                --this.activeTransitionToScreenCount;
            }
            else
            {
                Log.instance.Error("Programming error, attempting to complete more active transitions than actually started");
            }
        }

        /// <summary>
        /// Requests the screen asynchronously
        /// </summary>
        /// <param name="screenId"></param> The identifier of the screen.
        public void RequestScreenAsync( string screenId, bool forceRoute = false )
        {
            RequestScreenAsync( screenId, screenId, forceRoute );
        }

        public void RequestScreenAsync(string screenId, string sceneName, bool forceRoute = false)
        {
            Log.instance.Channel(ScreenManagerChannel,
                "ScreenManager.RequestScreenAsync called, fromScreen={0}, toScreen={1}, screenId={2}, sceneName={3}",
                fromScreen, toScreen, screenId, sceneName);

            if (string.IsNullOrEmpty(screenId) || string.IsNullOrEmpty(sceneName))
            {
                Log.instance.Error("ScreenManager.RequestScreenAsync called with invalid paramters, screenId={0}, sceneName={1}, aborting",
                    screenId, sceneName);
                return;
            }

            // Compared with the last requested screen, so a repeat request for it, even during its
            // own load, is dropped.
            if (toScreen == screenId)
            {
                Log.instance.Warning("ScreenManager.RequestScreenAsync detected request for same screen, toScreen={0} == screenId={1}, aborting",
                    toScreen, screenId);
                return;
            }

            // Overlay requests, and requests that a running load refuses, leave fromScreen and
            // toScreen unchanged.
            if ("LoadingScreen" != screenId && (!isScreenLoading || forceRoute))
            {
                fromScreen = toScreen;
                toScreen = screenId;
            }

            CrashReporter.instance.LeaveBreadcrumb("RequestScreenAsync() from=" + fromScreen + ", to=" + toScreen);

            // Logged once, on the first request, as whole milliseconds since startup; 3.25 seconds
            // gives 3250.
            if (!didLogBootstrapTime)
            {
                Log.instance.Channel("Benchmark", "TotalSceneLoad_Bootstrap = {0} MS", (int)(Time.realtimeSinceStartup * 1000));
                didLogBootstrapTime = true;
            }

            // A request that arrives before the previous change finished closes that change's
            // marker here, so its logged time ends at this request.
            if (currentScreenMarker != null)
            {
                currentScreenMarker.StopTimer();
                Log.instance.Channel("Benchmark", "{0} = {1} MS", currentScreenMarker.name, currentScreenMarker.elapsedTime);
                currentScreenMarker.Dispose();
            }

            currentScreenMarker = new ManualMarker("TotalSceneLoad_" + sceneName, Marker.Lifetime.Global);
            currentScreenMarker.StartTimer();

            // The marker covers only the start of the coroutine, which runs synchronously up to
            // its first yield.
            using (AutoMarker.AutoMark("RequestScreenAsync screen=" + screenId))
            {
                StartCoroutine(RequestScreen(screenId, sceneName, forceRoute));
            }
        }

        public void RequestPreviousScreen()
        {
            // Example: at Table after leaving Lobby, the top of the history is Lobby; this pops
            // Lobby and requests it without pushing Table. The flag stays set until
            // FinishedTransitions clears it.
            this.isBackTransition = true;
            if (this.screenHistory.Count > 0)
            {
                // History holds scene names, which this overload passes as both the screen id and
                // the scene name.
                RequestScreenAsync(this.screenHistory.Pop());
            }
            else
            {
                Log.instance.Error("ScreenHistory is empty, using router to determine screen.");
                PokerRouter.instance.GoToAppropriateScreen();
            }
        }

        public void RegisterTransitionToFinish(Transition.Transition transition)
        {
            // A set, so registering the same transition twice needs only one unregister.
            this.transitionsToFinish.Add(transition);
        }

        public void UnregisterTransitionToFinish(Transition.Transition transition)
        {
            this.transitionsToFinish.Remove(transition);

            // check to see if we're done transitioning and finish of if we are
            if (this.transitionsToFinish.Count == 0)
            {
                // Removing a transition while the set is already empty, even one that was never
                // registered, also starts finishing.
                StartCoroutine(this.FinishedTransitions());
            }
        }

        public void CancelScreenLoad()
        {
            // Undoes RequestScreen's bookkeeping by clearing the loading flag and removing the
            // newest history entry.
            isScreenLoading = false;
            if (this.screenHistory.Count > 0)
            {
                this.screenHistory.Pop();
            }
        }

        public void ForceShowLoadingScreen()
        {
            StartCoroutine(ShowLoadingScreen());
        }

        public void ForceHideLoadingScreen()
        {
            StartCoroutine(HideLoadingScreen());
        }

        public string GetCurrentScreen()
        {
            return this.toScreen;
        }

        public bool IsShowingLoadingScreen()
        {
            if (loadingScreen == null)
                return false;
            // activeSelf reflects the object's own flag, so an overlay under an inactive parent
            // still counts as showing.
            return loadingScreen.activeSelf;
        }

        public long GetScreenLoadCount(string screenId)
        {
            if (string.IsNullOrEmpty(screenId))
            {
                Log.instance.Error("{0} called with invalid screenId, returning load count of 0", ScreenManagerChannel);
                return 0;
            }

            if (!this.screenLoadCount.ContainsKey(screenId))
            {
                ReadScreenLoadCountFromStorage(screenId);
            }

            return this.screenLoadCount[screenId];
        }
        
        public bool AtTableScreen()
        {
            string currentScreen    = GetCurrentScreen();
            // Substring match, so any screen name that contains "HoldemScreen" counts.
            return currentScreen != null && currentScreen.Contains("HoldemScreen");
        }
        
        public bool AtLobbyScreen()
        {
            string currentScreen    = GetCurrentScreen();
            return currentScreen != null && currentScreen.Contains("LobbyScreen");
        }

        #endregion
        
        #region Internal fields
        [SerializeField] private GameObject loadingScreen;     // Reference to loading screen prefab.

        #endregion

    }
}
