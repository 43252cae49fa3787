// Stands in for the game's tracking and API services: <baseUrl>/ztrack.php takes the "stats" form
// field (a JSON list of stats) and <apiUrl> takes the "batch" form field (a JSON list of
// {method, params}) and answers a JSON list with one {data, error} per call. Both accept and count.
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    public class TrackingService
    {
        private readonly object counterLock = new object();

        public int statsReceived { get; private set; }
        public int apiCallsReceived { get; private set; }

        public JsonNode AnswerZTrack(WebRequest request)
        {
            JsonArray stats = Json.Parse(request.Get("stats", "[]")) as JsonArray;
            int count = stats == null ? 0 : stats.Count;
            lock (counterLock)
            {
                statsReceived += count;
            }
            ServerLog.Line("ztrack", "{0} stats accepted (total {1}): {2}", count, statsReceived, Describe(stats));
            return new JsonObject { ["accepted"] = count };
        }

        /// <summary>
        /// The stats for the log, one counter/kingdom/phylum/class (or type) each.
        /// </summary>
        private static string Describe(JsonArray stats)
        {
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
            foreach (JsonNode stat in stats ?? new JsonArray())
            {
                string name = (string)stat["counter"] ?? (string)stat["type"];
                foreach (string level in new[] { "kingdom", "phylum", "class" })
                {
                    if (stat[level] != null)
                    {
                        name += "/" + (string)stat[level];
                    }
                }
                names.Add(name);
            }
            return string.Join(", ", names);
        }

        /// <summary>
        /// Each call is answered in order. track.buildSendKey gets a send key (a string, what the
        /// notification manager waits for); any other method gets an empty result.
        /// </summary>
        public JsonNode AnswerApi(WebRequest request)
        {
            JsonArray calls = Json.Parse(request.Get("batch", "[]")) as JsonArray;
            JsonArray answers = new JsonArray();
            if (calls != null)
            {
                foreach (JsonNode call in calls)
                {
                    string method = call == null || call["method"] == null ? string.Empty : call["method"].ToString();
                    JsonObject answer = new JsonObject();
                    if (method == "track.buildSendKey")
                    {
                        answer["data"] = "sk." + GameState.RandomToken(8);
                    }
                    else
                    {
                        answer["data"] = new JsonObject();
                    }
                    answer["error"] = null;
                    answers.Add(answer);
                    ServerLog.Line("api", "{0} -> {1}", method, answer.ToJsonString());
                }
            }
            lock (counterLock)
            {
                apiCallsReceived += answers.Count;
            }
            return answers;
        }
    }
}
