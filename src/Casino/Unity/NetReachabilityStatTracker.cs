/*
 * Turns reachability transitions from the bootstrap's NetReachabilityMonitor into counter stats.
 * Start subscribes one handler to each monitor event. Each handler maps the previous status to a
 * class name such as "wifi to 3g", and ReportStat sends it through ZTrackPhpWrapper when a lever
 * enables tracking. family and genus are read once in Awake from the device info and are included
 * in the reports.
 */
using UnityEngine;

using Wellezo.Casino.Tracking.ZTrack;

using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Casino.Unity
{
	/// <summary>
	/// Listens for network reachability events from the NetReachabilityMonitor,
	/// fires a stat when the event is observed.
	/// </summary>
	public class NetReachabilityStatTracker : Behavior
	{
		private const string Counter = "flow";
		/// <summary>
		/// Used when a handler finds no matching previous status. For example, the (NotReachable,
		/// NotReachable) lost event that the monitor sends when it starts offline is reported as
		/// this class.
		/// </summary>
		private const string DefaultClass = "unsupported";
		private const string Kingdom = "network";
		private const string Phylum = "switch";
		private const string Value = "1";
		
		private string family;
		private string genus;
		
		/// <summary>
		/// Unity runs Awake before Start, so family and genus are set before the handlers are
		/// subscribed.
		/// </summary>
		public void Awake()
		{
			family = DeviceInfo.currentDevice.appVersion.ToString();
			genus = DeviceInfo.currentDevice.deviceModel;
		}

		public void Start()
		{
			NetReachabilityMonitor monitor = Bootstrap.instance.netReachabilityMonitor;
			monitor.LostReachability += HandleLostReachability;
			monitor.GainedCarrierDataNet += HandleGainedCarrierDataNet;
			monitor.GainedLocalAreaNet += HandleGainedLocalAreaNet;
		}

		/// <summary>
		/// Removes the three handlers added in Start, looking the monitor up again through
		/// Bootstrap.
		/// </summary>
		public void Destroy()
		{
			NetReachabilityMonitor monitor = Bootstrap.instance.netReachabilityMonitor;
			monitor.LostReachability -= HandleLostReachability;
			monitor.GainedCarrierDataNet -= HandleGainedCarrierDataNet;
			monitor.GainedLocalAreaNet -= HandleGainedLocalAreaNet;
		}
		
		private void HandleLostReachability(NetworkReachability previous, NetworkReachability current)
		{
			string className = string.Empty;
			if (previous == NetworkReachability.ReachableViaCarrierDataNetwork)
			{
				className = "3g to none";
			}
			else if (previous == NetworkReachability.ReachableViaLocalAreaNetwork)
			{
				className = "wifi to none";
			}
			
			ReportStat(className);
		}
		
		private void HandleGainedCarrierDataNet(NetworkReachability previous, NetworkReachability current)
		{
			string className = string.Empty;
			if (previous == NetworkReachability.NotReachable)
			{
				className = "none to 3g";
			}
			else if (previous == NetworkReachability.ReachableViaLocalAreaNetwork)
			{
				className = "wifi to 3g";
			}
			
			ReportStat(className);
		}
		
		private void HandleGainedLocalAreaNet(NetworkReachability previous, NetworkReachability current)
		{
			string className = string.Empty;
			if (previous == NetworkReachability.NotReachable)
			{
				className = "none to wifi";
			}
			else if (previous == NetworkReachability.ReachableViaCarrierDataNetwork)
			{
				className = "3g to wifi";
			}
			
			ReportStat(className);
		}
		
		private void ReportStat(string className)
		{
			// Read on every report, so the lever can turn tracking on or off without
			// resubscribing. It defaults to off.
			bool enabled = CasinoApp.instance.levers.Get<bool>("feature.UnifiedClient.NetReachabilityStatTrackerEnabled", false);
			if (false == enabled)
			{
				Log.instance.Channel(NetReachabilityMonitor.Channel, "Tracker disabled, skipping stat report");
				return;
			}
			
			if (string.IsNullOrEmpty(className))
			{
				className = DefaultClass;
			}
			
			// Defaults to 1 when the lever is unset.
			int sampleRate = CasinoApp.instance.levers.Get<int>("feature.UnifiedClient.NetReachabilityStatTrackerSampleRate", 1);
			Log.instance.Channel(NetReachabilityMonitor.Channel, "Reporting stat with className={0}, family={1}, genus={2}, sampleRate={3}", className, family, genus, sampleRate);
			// A rate above 1 uses the sampled call, which also sends genus. A rate of 1, zero or a
			// negative value takes the plain counter call, which passes null in its last three
			// positions, so genus is not sent.
			if (1 < sampleRate)
			{
				ZTrackPhpWrapper.instance.AppendCounterSample(Counter, Value,
			                          Kingdom, Phylum, className, family, genus, 
			                          null, ZTrackPhpWrapper.DefaultTimestamp, sampleRate);
			}
			else
			{
				ZTrackPhpWrapper.instance.AppendCounter(Counter, Value, Kingdom, Phylum, className, family, null, null, null);
			}
		}
	}
}
