using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Web;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Metrics.UserAcquisition;
using Wellezo.UserAcquisition.Unity;
using Wellezo.Poker;
using Wellezo.Poker.Auth;
using Wellezo.Poker.UI.Screens;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Infra
{
    /// <summary>
    /// J78, J79, J81 and J82 from the start the player makes: the tracking parts the start scene
    /// and PokerBootstrap set going, and what they send once a guest logs in.
    /// </summary>
    public class StartTrackingTests : ProgramStartTestBase
    {
        private string DebugState()
        {
            var reps = (System.Collections.IEnumerable)typeof(CrashReporter).GetField("crashReporters", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CrashReporter.instance);
            string dbg = "";
            foreach (object r in reps)
            {
                dbg += r.GetType().Name + ";";
                if (r is Wellezo.Casino.Tracking.Splunk.SplunkLogReporter sp)
                {
                    dbg += " enabled=" + sp.enabled + " logs=" + ((System.Collections.IList)typeof(Wellezo.Casino.Tracking.Splunk.SplunkLogReporter).GetField("logs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sp))?.Count + " inflight=" + ((System.Collections.IList)typeof(Wellezo.Casino.Tracking.Splunk.SplunkLogReporter).GetField("logsInFlight", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sp))?.Count;
                }
            }
            dbg += " cache=" + (Directory.Exists(Application.temporaryCachePath) ? string.Join(",", Array.ConvertAll(Directory.GetFiles(Application.temporaryCachePath), f => Path.GetFileName(f) + ":" + new FileInfo(f).Length)) : "none");
            List<string> bodies = web.BodiesTo("/ajax/Log_PublishLogs.php");
            dbg += " bodies=" + bodies.Count + " lens=" + string.Join(",", bodies.ConvertAll(b => b.Length)) + " ajax=" + Wellezo.Casino.ServerConfig.activeServer.ajaxPath + " web=" + web.BaseUrl + " all=" + string.Join(",", web.BodiesTo("/ajax/Config_PreAuth.php").Count) + " online=" + Bootstrap.instance.netReachabilityMonitor.IsOnline() + " t=" + Time.realtimeSinceStartup;
            var pend = (System.Collections.IList)typeof(Wellezo.Casino.Unity.Dispatcher.ActionDispatcher).GetField("pending", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            dbg += " pending=" + pend.Count + " disp=" + BehaviorSingleton<Wellezo.Casino.Unity.Dispatcher.ActionDispatcher>.IsInstanceValid() + " now=" + Time.unscaledTime + "/" + Time.frameCount;
            foreach (object a in pend)
            {
                Type at = a.GetType();
                dbg += " [" + at.GetField("requester", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(a)?.GetType().Name + " f=" + at.GetField("dueFrame", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(a) + " t=" + at.GetField("dueTime", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(a) + "]";
            }
            return dbg;
        }

        /// <summary>
        /// The count stats posted to ztrack.php so far.
        /// </summary>
        private List<Dictionary<string, string>> SentStats()
        {
            List<Dictionary<string, string>> stats = new List<Dictionary<string, string>>();
            foreach (string body in web.BodiesTo("/ztrack.php"))
            {
                using (JsonDocument document = JsonDocument.Parse(HttpUtility.ParseQueryString(body)["stats"]))
                {
                    foreach (JsonElement stat in document.RootElement.EnumerateArray())
                    {
                        Dictionary<string, string> fields = new Dictionary<string, string>();
                        foreach (JsonProperty field in stat.EnumerateObject())
                        {
                            fields[field.Name] = field.Value.ToString();
                        }
                        if (fields.ContainsKey("counter"))
                        {
                            stats.Add(fields);
                        }
                    }
                }
            }
            return stats;
        }

        /// <summary>
        /// J81: the start scene's UserAcquisitionTracker starts the attribution tracker once the
        /// pre-auth config has given the anonymous id.
        /// </summary>
        [Fact]
        public void StartSetsGoingAttributionTracking()
        {
            Assert.NotNull(UserData.anonymousId);
            List<string> warnings = new List<string>();
            Log.LogHandler onWarning = (channel, message, trace) => warnings.Add(message);
            Log.instance.WarningLog += onWarning;
            try
            {
                Assert.False(Tracker.Initialize(new InitializationOptions("1", "1", TrackerEnvironment.Production, "1"), new AdjustTracker(null)));
                Assert.Contains(warnings, w => w.Contains("called while started"));
            }
            finally
            {
                Log.instance.WarningLog -= onWarning;
            }
        }

        /// <summary>
        /// J79: errors logged once the start has set the crash reporters going are shipped by the
        /// log reporter to Log_PublishLogs, also those beyond the few it keeps in
        /// memory (they wait in its ObjectCache file, which needs BinaryFormatter enabled).
        /// </summary>
        [Fact]
        public void LoggedErrorsAreShippedToPublishLogs()
        {
            for (int i = 1; i <= 12; i++)
            {
                Log.instance.Error("StartTrackingTests logged error #{0}#", i);
            }

            Func<string> published = () => string.Join("\n", web.BodiesTo("/ajax/Log_PublishLogs.php").ConvertAll(HttpUtility.UrlDecode));
            // The reporter sends what waits on disk along with the next lines logged, as a running
            // game keeps logging: a line every 2 s of game time.
            int frames = 0;
            Assert.True(EngineHost.RunUntil(() =>
            {
                if (++frames % 60 == 0)
                {
                    Log.instance.Warning("StartTrackingTests still running");
                }
                return published().Contains("logged error #12#");
            }, 30f), "the errors were not published " + DebugState());
            string all = published();
            for (int i = 1; i <= 12; i++)
            {
                Assert.Contains("logged error #" + i + "#", all);
            }
        }

        /// <summary>
        /// J78 and J82: the start's app_entry counter and, once a guest's login completes, the
        /// device signals with their emulator score reach the tracking endpoint.
        /// </summary>
        [Fact]
        public void LoginSendsDeviceSignalsAndTheStartCounters()
        {
            LogInAsGuest();

            Assert.True(EngineHost.RunUntil(() => SentStats().Exists(s => s["counter"] == "DeviceSignals" && s["kingdom"] == "score"), 20f),
                "no device signals were sent");
            List<Dictionary<string, string>> stats = SentStats();
            Assert.Equal("0", stats.Find(s => s["counter"] == "DeviceSignals" && s["kingdom"] == "score")["phylum"]);
            Assert.Contains(stats, s => s["counter"] == "DeviceSignals" && s["kingdom"] == "MODEL");
            Assert.Contains(stats, s => s["counter"] == "app_entry");
        }
    }
}
