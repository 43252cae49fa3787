/*
 * Resets the ZTrackPhpWrapper singleton and wires it to the dispatcher. It then records two
 * counters, one through the fluent report builder and one through the positional AppendCounter,
 * plus one report with an empty strict level. The test checks that exactly one POST reaches the
 * tracking endpoint, carrying a JSON list of the two valid counters in order.
 */
using System.Collections.Generic;
using System.Linq;
using Wellezo.Casino;
using Wellezo.Casino.JSON;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Tracking.ZTrack.Unity;
using Xunit;

namespace Tests.Web
{
    public class ZTrackTests : WebTestBase
    {
        [Fact]
        public void CountersAreBatchedAndSentToTheTrackingEndpoint()
        {
            // Releasing first discards counters queued by earlier tests, which would otherwise be
            // batched into this request.
            Singleton<ZTrackPhpWrapper>.Release();
            ZTrackPhpWrapper.instance.SetZTrackDispatcher(ZTrackDispatcher.instance);

            new ZTrackReport().Counter(ZTrackConst.Counter.flow).Kingdom(ZTrackConst.Kingdom.lobby).Phylum("holdem").Genus(ZTrackConst.Genus.click).Value(3).Report();
            // The assertions below show the first argument landing in counter, the fifth in class
            // and the last in milestone.
            ZTrackPhpWrapper.instance.AppendCounter("table", "100", "play_now", "holdem", "9-normal", null, "click", "5000");
            // A strict level left empty: logged, not sent.
            new ZTrackReport().Counter(ZTrackConst.Counter.table).KingdomStrict(null).Genus(ZTrackConst.Genus.view).Report();

            string path = "/" + ZTrackDispatcher.Endpoint;
            RunFramesUntil(() => server.RequestsTo(path).Count > 0);

            // Single shows that all counters were batched into one request.
            ListenerServer.Received sent = server.RequestsTo(path).Single();
            Assert.Equal("POST", sent.Method);
            List<object> stats = (List<object>)Json.Deserialize(sent.Form[ZTrackDispatcher.StatsField]);
            Assert.Equal(2, stats.Count);

            Dictionary<string, object> first = (Dictionary<string, object>)stats[0];
            Assert.Equal("flow", first["counter"]);
            Assert.Equal("lobby", first["kingdom"]);
            Assert.Equal("holdem", first["phylum"]);
            Assert.Equal("click", first["genus"]);
            // The value is sent as a string, so 3 arrives as "3".
            Assert.Equal("3", first["value"]);
            // Levels that were never set are left out of the entry rather than sent empty.
            Assert.False(first.ContainsKey("family"));

            Dictionary<string, object> second = (Dictionary<string, object>)stats[1];
            Assert.Equal("table", second["counter"]);
            Assert.Equal("9-normal", second["class"]);
            Assert.Equal("5000", second["milestone"]);
            // Released again so later tests start from a fresh wrapper.
            Singleton<ZTrackPhpWrapper>.Release();
        }
    }
}
