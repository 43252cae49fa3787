#define CASINO_LOG

using System;
using System.Collections;
using System.Net.Sockets;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Utility.DeviceInformation;

/// <summary>
/// Base class for checking network status
/// </summary>
public abstract class NetStatus : MonoBehaviourSingleton<NetStatus>, INetStatus
{	
	public enum Reachability
	{
		Offline,
		Online,
		Lagging,
		Unknown
	}
	public const string Channel = "NetStatus";
    private static Reachability currentStatus;
	
	public string testHost = "api.service.example";
	public int testPort = 80;
	public int timeOutInSeconds = 10;
	public int intervalInSeconds = 2;
	public float DefaultWaitForInternetSeconds = 0f;
	public int DefaultNumRetry = 3;
    
    public delegate void ReachabilityStatusHandler();
    /// <summary>
    /// Fires any time network goes from Online to Offline
    /// </summary>
    public event ReachabilityStatusHandler LostReachability;
    /// <summary>
    /// Fires when network goes from any state to use Cellular web access
    /// </summary>
    public event ReachabilityStatusHandler GainedCarrierDataNet;
    /// <summary>
    /// Fires when network goes from any state to use Wireless Web access
    /// </summary>
    public event ReachabilityStatusHandler GainedLocalAreaNet;

    /// <summary>
    /// Fires any time generic connections state changes
    /// </summary>
    public event System.Action<bool> ConnectionEvent;
    /// <summary>
    /// Fires when the check is complete, even if state hasn't changed anything
    /// </summary>
    public event System.Action ConnectionUpdated;

    /// <summary>
    /// Calls connection change events
    /// </summary>
    public void RaiseConnectionChanged(bool online)
    {
        if (ConnectionEvent != null)
        {
            ConnectionEvent(online);
        }
    }
    /// <summary>
    /// Calls the updated event
    /// </summary>
    public void RaiseConnectionUpdated()
    {
        if (ConnectionUpdated != null)
        {
            ConnectionUpdated();
        }
    }

    /// <summary>
    /// Callback to get notified when something is interested in leaving a breadcrumb.
    /// </summary>
    public Action<string> onLeaveBreadcrumb;

    /// <summary>
    /// Waits until the implementation has detected whether we have an internet connection.
    /// </summary>
    /// <returns>The enumerator that can be used with StartCoroutine or Wellezo.Zdk.SaferoutineEx</returns>
    public virtual IEnumerator WaitForFirstCheck()
    {
        yield break;
    }

    /// <summary>
    /// Notifies the checker that it should immediately retest the connection
    /// </summary>
    public virtual void CheckNow()
    {
    }

    /// <summary>
    /// Notifies the checker that it should reset itself
    /// </summary>
    public virtual void ResetChecker()
    {
    }

    /// <summary>
    /// Generic check of netstatus
    /// </summary>
    /// <returns><c>true</c> is connected to a network, <c>false</c> otherwise</returns>
    public virtual bool IsOnline()
    {
        return true;
    }

    /// <summary>
    /// Returns more specific data about online status
    /// Note: not all platforms will implement this perfectly.
    /// Check platform for design details
    /// </summary>
    public virtual Reachability Status()
    {
        // The base mapping never yields Lagging or Unknown.
        return IsOnline() ? Reachability.Online : Reachability.Offline;
    }

    /// <summary>
    /// Runs the specified callback when you are online.
    /// If you're already online, it calls the callback immediately.
    /// If we're currently offline, it will run the callback as soon as you come back online.
    /// 
    /// If the callback should be run only after <i>consistently</i> checking that you are online
    /// (e.g. there was an outage and now the services are back up), please wait until
    /// WaitForFirstCheck() completes, then use RunWhenOnline.
    /// </summary>
    /// <param name="action">Callback to call when you are online.</param>
    public void RunWhenOnline(Action action)
    {
        if (IsOnline())
        {
            action();
        }
        else
        {
            // Assigning null first lets the lambda refer to itself so it can unsubscribe.
            Action<bool> listener = null;
            listener = (online) =>
            {
                if (online)
                {
                    // The listener removes itself on the first online event, so action runs once.
                    // Offline events leave it subscribed.
                    ConnectionEvent -= listener;
                    action();
                }
            };
            ConnectionEvent += listener;
        }
    }

    public virtual IEnumerator WaitForInternet(float seconds, int numRetry, Action<bool> callback)
    {
        DateTime waitUntil = DateTime.Now + TimeSpan.FromSeconds(seconds);
        // With seconds <= 0 the loop never runs and the callback gets the current state.
        while(DateTime.Now < waitUntil && !IsOnline())
        {
            yield return null;
        }
        callback(IsOnline());
    }
    
    public virtual IEnumerator WaitForInternet(Action<bool> callback)
    {
        return WaitForInternet(DefaultWaitForInternetSeconds, DefaultNumRetry, callback);
    }
    
    /// <summary>
    /// If there is no connection, this will wait the number
    /// of DefaultWaitForInternetSeconds and call the callback
    /// when either the internet connection is back or we time out
    /// it will immediately respond with true if already online
    /// </summary>
    /// <param name="callback">The action to call when we either time out or don't time out</param>
    public void CheckInternetConnection(Action<bool> callback)
    {
        if (IsOnline())
        {
            callback(true);
        }
        else if (DefaultWaitForInternetSeconds != 0)
        {   
            Wellezo.Zdk.SaferoutineEx.StartSaferoutine(this, WaitForInternet(callback));
        }
        else
        {
            // With no wait configured, the callback runs at once with the current value.
            callback(IsOnline());
        }
    }

	public static void NotifyRequestStarted(float timeout_seconds)
	{
		// Notifications are no-ops while no instance exists.
		if(MonoBehaviourSingleton<NetStatus>.Singleton != null)
			MonoBehaviourSingleton<NetStatus>.Singleton.NotifyRequestStartedInternal(timeout_seconds);
	}

	public static void NotifyNetworkDown()
	{
		if(MonoBehaviourSingleton<NetStatus>.Singleton != null)
        {
            // The static status suppresses repeats, so consecutive down notifications fire
            // LostReachability once.
            if (currentStatus != Reachability.Offline || MonoBehaviourSingleton<NetStatus>.Singleton.IsOnline())
            {
                currentStatus = Reachability.Offline;
                MonoBehaviourSingleton<NetStatus>.Singleton.NotifyNetworkDownInternal();
                MonoBehaviourSingleton<NetStatus>.Singleton.FireNetworkDownEvent();
            }
        }
	}

	public static void NotifyNetworkUp()
	{
		if(MonoBehaviourSingleton<NetStatus>.Singleton != null)
        {
            if (currentStatus != Reachability.Online)
            {
                currentStatus = Reachability.Online;

                // Wifi is checked first. If neither wifi nor data is reported, no network-type
                // event fires, but the up hook still runs.
                if (DeviceInfo.currentDevice.IsAppUsingWifi())
                {
                    MonoBehaviourSingleton<NetStatus>.Singleton.FireNetworkUpWifiEvent();
                }
                else if (DeviceInfo.currentDevice.IsAppUsingDataNetwork())
                {
                    MonoBehaviourSingleton<NetStatus>.Singleton.FireNetworkUpCellularEvent();
                }
                MonoBehaviourSingleton<NetStatus>.Singleton.NotifyNetworkUpInternal();
            }
        }
	}

	public static void NotifyNetworkUnknown()
	{
		if(MonoBehaviourSingleton<NetStatus>.Singleton != null)
			MonoBehaviourSingleton<NetStatus>.Singleton.NotifyNetworkUnknownInternal();
	}


    protected void FireNetworkUpWifiEvent()
    {
        if (GainedLocalAreaNet != null)
        {
            GainedLocalAreaNet();
        }
    }

    protected void FireNetworkUpCellularEvent()
    {
        if (GainedCarrierDataNet != null)
        {
            GainedCarrierDataNet();
        }
    }

    protected void FireNetworkDownEvent()
    {
        if (LostReachability != null)
        {
            LostReachability();
        }
    }

	
	protected virtual void NotifyRequestStartedInternal(float timeout_seconds)
	{
		//nothing here
	}

	protected virtual void NotifyNetworkDownInternal()
	{
		//nothing here
	}
	
	protected virtual void NotifyNetworkUpInternal()
	{
		//nothing here
	}
	
	protected virtual void NotifyNetworkUnknownInternal()
	{
		//nothing here
	}
	
	protected void CheckInternetImpl(float seconds, Action<bool> onComplete)
	{
		TcpClient client = new TcpClient();

		ConnectWithTimeout(testHost, testPort, seconds, client, (success) => {
			client.Close();
				
			// The internal hooks run before onComplete, so subclass state is updated first.
			if(!success)
				NotifyNetworkDownInternal();
			else
				NotifyNetworkUpInternal();
			
			onComplete(success);
		});
	}
	
	private void AsyncResult_WaitOne(IAsyncResult asyncResult, float timeout_s, Action<bool> onComplete)
	{
		Wellezo.Zdk.SaferoutineEx.StartSaferoutine(this, AsyncResult_WaitOne_Corountine(asyncResult, timeout_s, onComplete));
	}
	
	private IEnumerator AsyncResult_WaitOne_Corountine(IAsyncResult asyncResult, float timeout_s, Action<bool> onComplete)
	{
		float end_time = Time.realtimeSinceStartup + timeout_s;
		
		// Real time is used so a changed Time.timeScale does not stretch the timeout.
		while (!asyncResult.IsCompleted && Time.realtimeSinceStartup < end_time)
		{
			yield return null;
		}
		
		// True only means the connect finished within the timeout. Whether it succeeded is decided
		// by EndConnect.
		onComplete(asyncResult.IsCompleted);
	}
	
	private void ConnectWithTimeout(string host, int port, float timeout_s, TcpClient client, Action<bool> completed)
	{   
		IAsyncResult connection_result = client.BeginConnect(host, port, null, null);
		
		AsyncResult_WaitOne(connection_result, timeout_s, 
			(success) => { 
				if(success)
				{
					try
					{
						// EndConnect throws when the connect failed. That is caught below and
						// reported as false.
						client.EndConnect(connection_result);
						completed(true);
						return;
					}
					catch(Exception e)
					{
						string crumb = "Error while checking connectivity: " + e.Message + "\n" + e.StackTrace;
						UnityEngine.Debug.Log(crumb);
		                if (onLeaveBreadcrumb != null)
		                {
		                    onLeaveBreadcrumb(crumb);
		                }
					}
				}
				
				completed(false);
			}
		);
	}

    protected override void OnDestroy()
    {
        onLeaveBreadcrumb = null;
        base.OnDestroy();
    }
}

/// <summary>
/// Simple active implementation of netstatus
/// </summary>
public class NetStatusActiveImpl : NetStatus
{
    private bool _isOnline = false;
    private bool isOnline
    {
        get { return _isOnline; }
        set 
        {
            // Any assignment counts as a completed check, including failures and the first-check
            // timeout. ConnectionEvent fires only on change, and ConnectionUpdated fires on every
            // set.
            firstCheckPerformed = true;
            if (value != _isOnline)
            {
                _isOnline = value;
                RaiseConnectionChanged(_isOnline);
            }
            
            RaiseConnectionUpdated();
        }
    }

    public override IEnumerator WaitForFirstCheck ()
    {
        if (!firstCheckPerformed)
        {
            // The deadline is counted from nextPoll. After Awake's poll this is now plus
            // intervalInSeconds, e.g. 2 + 10 = 12 s with the defaults.
            var firstCheckTimeout = nextPoll.AddSeconds(timeOutInSeconds);
            while (!firstCheckPerformed)
            {
                if (WellezoUtil.CurrentTime() > firstCheckTimeout)
                {
                    // Timing out forces offline, which also marks the first check as done.
                    isOnline = false;
                    yield break;
                }
                yield return null;
            }
        }
        yield break;
    }

    public override void CheckNow ()
    {
        // The next Update performs the poll.
        nextPoll = WellezoUtil.CurrentTime();
    }

    private bool firstCheckPerformed = false;
    private DateTime nextPoll = WellezoUtil.CurrentTime();
    override protected void Awake()
    {
        base.Awake();
        CheckIsOnline();
    }

    private void Update()
    {
        CheckIsOnline();
    }

    private void CheckIsOnline()
    {
        if(WellezoUtil.CurrentTime() >= nextPoll)
        {
            // This is scheduled before the probe starts, so the next poll comes intervalInSeconds
            // later however long this probe takes.
            nextPoll = WellezoUtil.CurrentTime().AddSeconds(intervalInSeconds);

            // When the platform reports no reachability, no TCP probe is made.
            if(Application.internetReachability == NetworkReachability.NotReachable)
            {
                isOnline = false;
                return;
            }


            try
            {
                CheckInternetImpl(timeOutInSeconds, (online) => {
                    firstCheckPerformed = true;
                    isOnline = online;
                });
            }
            catch(Exception e)
            {
                UnityEngine.Debug.LogError(e);	
                isOnline = false;
            }
        }
    }

    public override bool IsOnline()
    {
        if (!firstCheckPerformed)
        {
            // The current value is still returned, which is false until a check completes.
            Debug.LogError("You called IsOnline before NetStatus was ready.  You must make sure you wait until it's ready first!");
        }
        return isOnline;
    }
}

/// <summary>
/// Passive implementation of network checking which polls the API while offline
/// and tracks request timeouts to detect lagging connections.
/// </summary>
public class NetStatusPassiveImpl : NetStatus 
{
    private bool experimentInProgress = false;
    private bool applicationPaused = false;
    
    /// <summary>
    /// This starts true so Status() reports Unknown rather than Offline before any result.
    /// </summary>
    [SerializeField] private bool reachabilityUnknown = true; 
    [SerializeField]
    private bool reachableByExperiment = false;
    public float timeoutSignalThreshold_fraction = 0.5f;
    public bool debugIsOnline = true; //Simulate offline
	
    private float lastCheckTime = 0.0f;
    /// <summary>
    /// MaxValue means no request deadline is pending.
    /// </summary>
    private float timeoutTime = float.MaxValue;
    private float lagSignalTime = float.MaxValue;
    private Reachability lastStatus = Reachability.Unknown;
    
    protected void Update()
    {
        CheckAndNotifyStatusChange();
        CheckApiAvailability();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        applicationPaused = pauseStatus;
		
		if (pauseStatus)
		{
			// After a pause, the state is unknown until a fresh result comes in.
			reachabilityUnknown = true;
		}
    }

    void CheckAndNotifyStatusChange()
    {
        Reachability currentStatus = Status();    
        if (lastStatus != currentStatus)
        {
            lastStatus = currentStatus;
            string message = "Network reachability changed to: " + Application.internetReachability.ToString() + " exp: " + reachableByExperiment.ToString() + " status: " + currentStatus.ToString();
            Log.instance.Channel(NetStatus.Channel, message);
            // This also fires for Online to Lagging and back, where IsOnline() stays true, so
            // listeners can get the same value twice in a row.
            RaiseConnectionChanged(IsOnline());
            RaiseConnectionUpdated();
        }
    }
  
    void CheckApiAvailability()
    {
        // The API is only polled while not online. Paused apps and a probe already in flight are
        // skipped.
        if(!IsOnline() && !experimentInProgress && !applicationPaused && Time.realtimeSinceStartup > lastCheckTime + intervalInSeconds)
        {
            experimentInProgress = true;
        	//Experiment must be queue up in a Coroutine
        	Wellezo.Zdk.SaferoutineEx.StartSaferoutine(this, WaitForApiCheck());
        }
    }

    IEnumerator WaitForApiCheck()
    {
		using( WWW request = new WWW(Wellezo.Zdk.WellezoConstants.ApiCheckUrl) ) {
	        float timeout = Time.realtimeSinceStartup + timeOutInSeconds;
	        while(!request.isDone)
	        {
	            if(Time.realtimeSinceStartup > timeout)
				{
					break;
				}
	            yield return null;
	        }
	        if(request.isDone)
	        {
	        	if(string.IsNullOrEmpty(request.error))
	        	{
	        		if(request.responseHeaders.ContainsKey("REQUEST-ID"))
        			{
		                NotifyNetworkUpInternal();
        			}
        			else
        			{
        				// A response without this header does not count as online and leaves the
        				// state unchanged.
        				UnityEngine.Debug.LogWarning("API check succeeded, but it was missing the PBR header, user is likely behind a captive portal");
        			}
	        	}
	        	else
	        	{
					UnityEngine.Debug.LogWarning("API check failed, user is likely still offline: " + request.error);
	        	}
	        }
	        // This is set after every attempt, whatever the result, so the next check waits
	        // intervalInSeconds.
	        lastCheckTime = Time.realtimeSinceStartup;
	        experimentInProgress = false;
			// On timeout the flags above are already cleared, so a new check may start. This
			// coroutine then waits for the request before the using block disposes it.
			if(!request.isDone)
			{
				yield return request;
			}
		}
    }

	public override void ResetChecker ()
	{
        lastCheckTime = Time.realtimeSinceStartup;
	}
    
	protected override void NotifyRequestStartedInternal(float timeout_seconds)
	{
		float now = Time.realtimeSinceStartup;
		float new_timeout = now + timeout_seconds;
		// Only the earliest deadline is kept. A later request whose deadline is further out leaves
		// both times unchanged, and only NotifyNetworkUpInternal clears them.
		if(new_timeout < timeoutTime)
		{
			
			timeoutTime = new_timeout;
			// Example: a 10 s request started at 100 s with fraction 0.5 gives timeoutTime 110 and
			// lagSignalTime 105. Status() reports Lagging after 105 s.
			lagSignalTime = now + (timeout_seconds * timeoutSignalThreshold_fraction);
		}
	}

	protected override void NotifyNetworkDownInternal()
	{
		reachableByExperiment = false;
        reachabilityUnknown = false;
        CheckAndNotifyStatusChange();
	}

	protected override void NotifyNetworkUpInternal()
	{
		reachableByExperiment = true;
        reachabilityUnknown = false;
		// Any success clears the pending deadline, which also ends Lagging.
		timeoutTime = float.MaxValue;
		lagSignalTime = float.MaxValue;
        CheckAndNotifyStatusChange();
	}


	protected override void NotifyNetworkUnknownInternal()
	{
        reachabilityUnknown = true;
        CheckAndNotifyStatusChange();
	}

    public override bool IsOnline()
    {
        // All three must hold. A pause or NotifyNetworkUnknown sets reachabilityUnknown, which
        // makes this false until a new probe result arrives.
        return reachableByExperiment && debugIsOnline && !reachabilityUnknown;
    }

    public override Reachability Status()
    {
        //only return offline if we are for sure offline, not just unknown
        if (!IsOnline())
        {
            // Unknown is kept apart from Offline, so a state that has not been confirmed is never
            // reported as Offline.
            if (reachabilityUnknown)
            {
                return Reachability.Unknown;
            }
            else
            {
                return Reachability.Offline;
            }
        }
        
        //check any increases in timeout
        //to throttle or better describe aysnc reachability
        if (Time.realtimeSinceStartup > lagSignalTime)
        {
            return Reachability.Lagging;
        }
    
		return Reachability.Online;
    }

	public float SecondsUntilDisconnect()
	{
		// With no pending request this returns a very large value.
		return timeoutTime - Time.realtimeSinceStartup;
	}
}
