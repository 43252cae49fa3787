using System.Collections.Generic;
using System.Text.Json;
using System.Web;

namespace Tests.Infra
{
    /// <summary>
    /// A start as the player makes it, with what the game sent to the tracking and log endpoints
    /// read back from the web host between the game and the server.
    /// </summary>
    public abstract class InfraTestBase : ProgramStartTestBase
    {
        /// <summary>
        /// The count stats posted to ztrack.php so far, each as its level names and values.
        /// </summary>
        protected List<Dictionary<string, string>> SentStats()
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
        /// True once a stat with these levels (name, value pairs) was posted.
        /// </summary>
        protected bool StatSent(params string[] levels)
        {
            return SentStats().Exists(stat =>
            {
                for (int i = 0; i + 1 < levels.Length; i += 2)
                {
                    string value;
                    if (!stat.TryGetValue(levels[i], out value) || value != levels[i + 1])
                    {
                        return false;
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// All that was posted to Log_PublishLogs so far, decoded.
        /// </summary>
        protected string PublishedLogs()
        {
            return string.Join("\n", web.BodiesTo("/ajax/Log_PublishLogs.php").ConvertAll(HttpUtility.UrlDecode));
        }
    }
}
