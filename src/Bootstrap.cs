using System.Collections;

using UnityEngine;

using DarkTonic.MasterAudio;

using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Performance;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Tracking.ZTrack.Unity;
using Wellezo.Casino.Unity;
using Wellezo.Zdk;

/// <summary>
/// Root app object. It sets up logging, storage, tracking and networking in Awake, forwards pause,
/// resume and quit as events, and drives per-frame marker updates.
/// </summary>
public abstract class Bootstrap : Behavior
{
    public delegate void AppPauseResumeHandler();
    public delegate void AppQuitHandler();

    public event AppPauseResumeHandler AppPaused;
    public event AppPauseResumeHandler AppResumed;
    public event AppQuitHandler AppQuit;

    public const string Channel = "Bootstrap";
    protected static Bootstrap internalInstance = null;

    protected MarkerManager markerManager { get; private set; }
    public Wellezo.Casino.Unity.NetReachabilityMonitor netReachabilityMonitor { get; private set; }

    public static Bootstrap instance
    {
        get
        {
            // Lookup order is the cached instance, then an object already in the scene, then a
            // copy of the BootstrapPrefab resource.
            if (null == internalInstance)
            {
                // Find the instance in the scene.
                internalInstance = FindObjectOfType(typeof(Bootstrap)) as Bootstrap;
                // If null, Find() failed, so instantiate the root GameObject.
                if (null == internalInstance)
                {
                    var bootstrapPrefab =  Resources.Load("BootstrapPrefab") as GameObject;
                    Instantiate(bootstrapPrefab);
                    // Register the instance now that it's been created.
                    SetInstance(FindObjectOfType(typeof(Bootstrap)) as Bootstrap);
                }
            }
            return internalInstance;
        }
    }

    public static bool doesInstanceExist
    {
        get { return (null != internalInstance); }
    }

    private static void SetInstance(Bootstrap newInstance)
    {
        if (null == newInstance)
        {
            Log.instance.Error("Bootstrap.SetInstance called with invalid instance parameter");
            return;
        }
        internalInstance = newInstance;
        DontDestroyOnLoad(internalInstance.gameObject);
    }

    protected Bootstrap()
    {
    }

    // Unity lifecycle method, called by Unity when the object that the script script
    // is attached to is spawned.
    public void Awake()
    {
        // A second Bootstrap leaves the first as the instance and destroys itself.
        if (null == internalInstance)
        {
            SetInstance(this);
        }
        else if (this != internalInstance)
        {
            Destroy(gameObject);
            return;
        }

        netReachabilityMonitor = GetComponent<NetReachabilityMonitor>();
        // Both request clients below are given this monitor, so it must exist before they are
        // configured.
        AssertTrue(null != netReachabilityMonitor, "Bootstrap.Awake encountered invalid NetReachabilityMonitor component");

        // Concurrency comes from a lever and defaults to 20 when the lever is unset.
        WebRequestManager.Singleton.MaxConcurrentRequests = CasinoApp.instance.levers.Get<int>("feature.UnifiedClient.maxConcurrentWebRequests", 20);
        WebRequestManager.Singleton.SetNetStatusInstance(netReachabilityMonitor);
        DapiClientV2.Singleton.SetNetStatusInstance(netReachabilityMonitor);

        EnableChannelLogs();
        Log.instance.Channel(Channel, "FLOW: Bootstrap: Awake: Log is now setup");

        Log.instance.Channel(Channel, "Initializing crash reporter");
        CrashReporter.instance.Init();
        FacebookUtility.Init();

        // Get the marker manager, to register its update loop.
        markerManager = MarkerManager.instance;

        // Create a storage accessor an assign it to the Singleton.
        var localStorage = new PlayerPrefsStorage();
        // Storage is assigned before the new-prefs check below reads it.
        Wellezo.Casino.Config.LocalStorage.instance = localStorage;

        // Assign ZTrackDispatcher to the ZTrack.Controller
        ZTrackPhpWrapper.instance.SetZTrackDispatcher(ZTrackDispatcher.instance);

        // We're in the first game load, so set these
        GameState.instance.isLoginFlow = true;
        GameState.instance.CurrentGameLaunchType = GameState.GameLaunchType.Cold;

        // If the prefs are new, execute new prefs connector-hook
        if (localStorage.GetBool("IsNewPrefs", true))
        {
            OnNewPlayerPrefs();
            localStorage.SetBool("IsNewPrefs", false);
            localStorage.Save();
        }

        // Bootstrap's children call Awake here.
        BootstrapAwake();

        // Calls BootstrapUpdate once per frame while this object stays active.
        StartCoroutine(UpdateCoroutine());
    }

    protected abstract void EnableChannelLogs();

    public void OnDestroy()
    {
        // Drops subscribers so a destroyed Bootstrap holds no references to them.
        AppPaused = null;
        AppResumed = null;
        AppQuit = null;
    }

    // called from the first bootstrap for it's sibling components.
    public abstract void BootstrapAwake();

    // Unity lifecycle method, called by Unity when the application pauses or unpauses.
    public void OnApplicationPause(bool paused)
    {
        DoApplicationPause(paused);
    }

    public void DoApplicationPause(bool paused)
    {
        if (true == paused)
        {
            // The breadcrumb and log are written only when there are subscribers.
            if (null != AppPaused)
            {
                CrashReporter.instance.LeaveBreadcrumb("Application Paused");
                Log.instance.Channel(Channel, "FLOW: Application Paused");
                AppPaused();
            }
        }
        else
        {
            if (null != AppResumed)
            {
                CrashReporter.instance.LeaveBreadcrumb("Application Resumed");
                Log.instance.Channel(Channel, "FLOW: Application Resumed");
                AppResumed();
            }
        }
    }

    public void OnApplicationQuit()
    {
        DoApplicationQuit();
    }

    public void DoApplicationQuit()
    {
        Log.instance.Channel(Channel, "FLOW: Application Quit");

        if (null != AppQuit) 
            AppQuit();
    }

    public virtual void BootstrapUpdate()
    {
        if (null != markerManager)
            markerManager.OnFrameStarted();
    }

    protected virtual void OnNewPlayerPrefs()
    {
        Log.instance.Channel(Channel, "New Player Prefs were created");
    }

    public static void ValidateLoaded()
    {
        // Reading instance may create the Bootstrap from its prefab, so this logs only when that
        // also fails.
        if (null == instance)
            Log.instance.Error("Bootstrap failed to load!");
    }

    private IEnumerator UpdateCoroutine()
    {
        while (true)
        {
            BootstrapUpdate();
            yield return null;
        }
    }
}
