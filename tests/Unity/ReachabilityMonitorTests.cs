/*
 * Drives NetReachabilityMonitor against a fake device reachability set on EngineHost, stepping
 * game time in 0.1-second frames and collecting each reported change as a string naming the
 * previous state. The monitor samples reachability only when its interval elapses, so a change
 * appears in the events and in IsOnline only after a poll; StopMonitoring and destroying the
 * monitor both end reporting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Unity;
using Xunit;

namespace Tests.Unity
{
    /// <summary>
    /// J12: NetReachabilityMonitor polls the device's reachability from a coroutine (started on the
    /// next frame, waking every interval of game time) and reports each change.
    /// </summary>
    [Collection("Engine")]
    public class ReachabilityMonitorTests : IDisposable
    {
        private readonly List<string> events = new List<string>();

        public void Dispose()
        {
            // Restores the local-network default so a test that ends offline does not carry that
            // state into the next one.
            EngineHost.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            EngineHost.Reset();
        }

        /// <summary>
        /// Steps 0.1-second frames until the summed time reaches seconds, so 0.6 gives about six
        /// frames and at least one 0.5-second poll.
        /// </summary>
        private static void RunSeconds(float seconds)
        {
            for (float t = 0f; t < seconds; t += 0.1f)
            {
                EngineHost.RunFrame(0.1f);
            }
        }

        private NetReachabilityMonitor NewMonitor()
        {
            NetReachabilityMonitor monitor = new GameObject("Monitor").AddComponent<NetReachabilityMonitor>();
            // Each handler records only the previous state, e.g. "lost from
            // ReachableViaLocalAreaNetwork".
            monitor.LostReachability += (previous, current) => events.Add("lost from " + previous);
            monitor.GainedLocalAreaNet += (previous, current) => events.Add("wifi from " + previous);
            monitor.GainedCarrierDataNet += (previous, current) => events.Add("carrier from " + previous);
            return monitor;
        }

        [Fact]
        public void ReportsChangesWhileMonitoringAndNoneAfterStop()
        {
            EngineHost.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            NetReachabilityMonitor monitor = NewMonitor();
            monitor.StartMonitoring(0.5f);
            RunSeconds(0.3f);

            EngineHost.InternetReachability = NetworkReachability.NotReachable;
            // Still online: no poll has run since reachability dropped after 0.3 seconds.
            Assert.True(monitor.IsOnline());
            RunSeconds(0.6f);
            Assert.Equal(new[] { "lost from ReachableViaLocalAreaNetwork" }, events);
            Assert.False(monitor.IsOnline());

            EngineHost.InternetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
            RunSeconds(0.6f);
            EngineHost.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            RunSeconds(0.6f);
            // Each state is held for 0.6 seconds, long enough for one poll, so every change is
            // seen once and in order.
            Assert.Equal(new[] { "lost from ReachableViaLocalAreaNetwork", "carrier from NotReachable", "wifi from ReachableViaCarrierDataNetwork" }, events);

            monitor.StopMonitoring();
            RunSeconds(0.6f);
            EngineHost.InternetReachability = NetworkReachability.NotReachable;
            RunSeconds(1f);
            Assert.Equal(3, events.Count);
            Assert.False(monitor.IsOnline());
        }

        [Fact]
        public void StartingOfflineReportsTheLossAtOnce()
        {
            EngineHost.InternetReachability = NetworkReachability.NotReachable;
            NetReachabilityMonitor monitor = NewMonitor();
            monitor.StartMonitoring(0.5f);
            // The loss is reported inside StartMonitoring, before any frame, with NotReachable as
            // the previous state too.
            Assert.Equal(new[] { "lost from NotReachable" }, events);

            UnityEngine.Object.Destroy(monitor.gameObject);
            RunSeconds(0.2f);
            // Unity's overloaded == makes a destroyed component compare equal to null.
            Assert.True(monitor == null);
            EngineHost.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            RunSeconds(1f);
            Assert.Single(events);
        }
    }
}
