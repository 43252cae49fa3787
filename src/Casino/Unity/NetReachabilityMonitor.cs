/*
 * Polls Application.internetReachability on a coroutine and raises one of three events when the
 * value changes between no network, carrier data and local area network. StartMonitoring records
 * the current status and schedules the coroutine for the next frame. The loop then compares each
 * sample with lastNetStatus and calls FireStatusEvent before updating it, so handlers receive both
 * the previous and the new value. isMonitoring is shared state: the coroutine sets it true when it
 * starts, and StopMonitoring clears it, which ends the loop after its current wait. While
 * monitoring, IsOnline answers from the cached status.
 */
using System;
using System.Collections;
using UnityEngine;

using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity
{
	/// <summary>
	/// Monitors for changes in reachability status -- no internet vs. 2G/3G vs. wifi.
	/// Broadcasts events when status changes.
	/// </summary>
	public class NetReachabilityMonitor : Behavior, INetStatus
	{
		public const string Channel = "NetReachabilityMonitor";
		public const float DefaultIntervalSecs = 0.5f;
		
		public delegate void ReachabilityStatusHandler(NetworkReachability previous, NetworkReachability current);
		/// <summary>
		/// Raised when the previous status was carrier data or local area net and the current one
		/// is NotReachable. StartMonitoring also raises it once with NotReachable for both
		/// arguments when monitoring starts while offline.
		/// </summary>
		public event ReachabilityStatusHandler LostReachability;
		public event ReachabilityStatusHandler GainedCarrierDataNet;
		public event ReachabilityStatusHandler GainedLocalAreaNet;
		
		//Setting to false stops the monitor coroutine loop
		private bool isMonitoring = false;
		
		private float intervalSecs = DefaultIntervalSecs;

        /// <summary>
        /// Set only by StartMonitoring and by the coroutine after FireStatusEvent, so it can lag
        /// the real status by up to one interval.
        /// </summary>
        public NetworkReachability lastNetStatus
        {
            get;
            private set;
        }
		
		public void Awake()
		{
			Log.instance.Channel(Channel, "Initializing");
		}
				
		public void OnDestroy()
		{
			// Cancels anything queued with this object as requester, such as the next-frame
			// coroutine start from StartMonitorCoroutine.
			CasinoUtility.CancelInvokeByRequester(this);
		}

		public void StopMonitoring()
		{
			Log.instance.Channel(Channel, "StopMonitoring called");
			if(false == isMonitoring)
			{
				Log.instance.Channel(Channel, "Monitor not running, ignoring stop");
				return;
			}

			// Only clears the flag. The running coroutine sees it at its next loop check, after
			// the current WaitForSeconds ends.
			isMonitoring = false;
		}

		public void StartMonitoring(float intervalSecs)
		{
			Log.instance.Channel(Channel, "StartMonitoring called, intervalSecs={0}", intervalSecs);

            lastNetStatus = Application.internetReachability;
			// The loop reports only changes, so a device already offline here would never report a
			// loss. This sends (NotReachable, NotReachable) up front instead.
			if (lastNetStatus == NetworkReachability.NotReachable && LostReachability != null)
			{
				Log.instance.Channel(Channel, "StartMonitor was called without reachability, firing status event, reachability={0}", lastNetStatus);
				LostReachability.Invoke(NetworkReachability.NotReachable, NetworkReachability.NotReachable);
			}

			StartMonitorCoroutine(intervalSecs);
		}

		private void StartMonitorCoroutine(float intervalSecs) 
		{
			// A running monitor asked for a different interval is stopped first, so the checks
			// below can start it again with the new value.
			if (isMonitoring && this.intervalSecs != intervalSecs)
			{
				Log.instance.Warning("{0} already monitoring, stopping to restart with new interval={1}, previous interval={2}", Channel, intervalSecs, this.intervalSecs);
				StopMonitoring();
			}

			// Zero or negative intervals stop monitoring and return without starting a coroutine.
			if (0f >= intervalSecs)
			{
				Log.instance.Warning("{0} encountered invalid intervalSecs={1}, disabling monitor", Channel, intervalSecs);
				StopMonitoring();
				return;
			}

			if (isMonitoring)
			{
				Log.instance.Channel(Channel, "Already monitoring, ignoring call to StartMonitoring");
				return;
			}

			this.intervalSecs = intervalSecs;
			Log.instance.Channel(Channel, "Starting coroutine to monitor reachability status, currentStatus={0}, intervalSecs={1}", lastNetStatus, this.intervalSecs);

			//start the coroutine on the next frame
			CasinoUtility.InvokeOnNextFrame(this, delegate()
			{ 
				StartCoroutine(MonitorCoroutine()); 
			});
		}
		
		private IEnumerator MonitorCoroutine()
		{
			// The flag becomes true only here, one frame after StartMonitorCoroutine is called,
			// not at the time of the call.
			isMonitoring = true;

			while(isMonitoring)
			{
				Log.instance.Channel(Channel, "Checking status, status={0}", lastNetStatus);

                NetworkReachability status = Application.internetReachability;
				if (lastNetStatus != status)
				{
					Log.instance.Channel(Channel, "Status changed from={0} to={1}", lastNetStatus, status);

					// FireStatusEvent reads lastNetStatus as the previous value, so it must run
					// before the assignment below.
					FireStatusEvent(status);
					lastNetStatus = status;
				}

				Log.instance.Channel(Channel, "Waiting seconds={0}", intervalSecs);
				yield return new WaitForSeconds(intervalSecs);
			}

			Log.instance.Channel(Channel, "Monitor loop stopped");
		}

        private void FireStatusEvent(NetworkReachability status)
		{
			// Example: a last status of LocalAreaNetwork gives lastWasWifiOr3G true, lastWasNot3G
			// true and lastWasNotWifi false, so a new CarrierDataNetwork status takes the third
			// branch. lastWasNot3G is false only when the last status was carrier data, and
			// lastWasNotWifi is false only when it was local area net.
			bool lastWasWifiOr3G = lastNetStatus == NetworkReachability.ReachableViaCarrierDataNetwork ||
					NetworkReachability.ReachableViaLocalAreaNetwork == lastNetStatus;
			
			bool lastWasNot3G = false == lastWasWifiOr3G || 
					NetworkReachability.ReachableViaLocalAreaNetwork == lastNetStatus;

			bool lastWasNotWifi = false == lastWasWifiOr3G || 
					NetworkReachability.ReachableViaCarrierDataNetwork == lastNetStatus;

			// At most one event fires per change. A branch whose event has no subscribers is
			// skipped.
			if (lastWasWifiOr3G && NetworkReachability.NotReachable == status  && LostReachability != null)
			{
				Log.instance.Channel(Channel, "Firing event=(Lost reachability), previous={0}, current={1}", lastNetStatus, status);
				LostReachability.Invoke(lastNetStatus, status);
			}
			else if (lastWasNotWifi && NetworkReachability.ReachableViaLocalAreaNetwork == status && GainedLocalAreaNet != null)
			{
				Log.instance.Channel(Channel, "Firing event=(Gained local area net), previous={0}, current={1}", lastNetStatus, status);
				GainedLocalAreaNet.Invoke(lastNetStatus, status);
			}
			else if (lastWasNot3G && NetworkReachability.ReachableViaCarrierDataNetwork == status && GainedCarrierDataNet != null)
			{
				Log.instance.Channel(Channel, "Firing event=(Gained carrier data net), previous={0}, current={1}", lastNetStatus, status);
				GainedCarrierDataNet.Invoke(lastNetStatus, status);
			}
		}

		/// <summary>
		/// If monitoring, checks last stored status.
		/// If not monitoring, queries the current reachability from the application.
		/// </summary>
		public bool IsOnline()
		{
			// While monitoring, this returns the cached sample rather than querying Unity.
			if(isMonitoring)
			{
                return NetworkReachability.NotReachable != lastNetStatus;
			}

		    return NetworkReachability.NotReachable != Application.internetReachability;
		}

		public void CheckInternetConnection(Action<bool> callback)
		{
			if(null == callback)
			{
				return;
			}
			
			bool isOnline = IsOnline();
			callback(isOnline);
		}
	}
}
