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
    /// J78, J81 and J82 from the start the player makes: the tracking parts the start scene
    /// and PokerBootstrap set going, and what they send once a guest logs in.
    /// </summary>
    public class StartTrackingTests : ProgramStartTestBase
    {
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
