/*
 * Turns the stat lists that ZTrackPhpWrapper.Flush hands over into POST requests to the active
 * server and schedules them on WebRequestManager. The request's result is only logged, so a
 * refused batch is not sent again. Update, OnApplicationPause and OnApplicationQuit call
 * ZTrackPhpWrapper.Flush, which calls back into Dispatch. That wrapper must already hold this
 * dispatcher through SetZTrackDispatcher, or its stats keep waiting.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.JSON;
using Wellezo.Casino.Unity;
using Wellezo.Zdk;

namespace Wellezo.Casino.Tracking.ZTrack.Unity
{
    /// <summary>
    /// Sends ZTrack batches to the tracking endpoint of the active server
    /// (baseUrl + "/" + Endpoint), as a POST whose "stats" field is the JSON list of stats. Every
    /// FlushIntervalSeconds, and when the app pauses or quits, it has ZTrackPhpWrapper flush what
    /// waits. A batch the endpoint refuses is not sent again.
    /// </summary>
    public class ZTrackDispatcher : BehaviorSingleton<ZTrackDispatcher>
    {
        public const string Endpoint = "ztrack.php";
        public const string StatsField = "stats";
        public const float FlushIntervalSeconds = 5f;
        public const float RequestTimeoutSeconds = 15f;

        /// <summary>
        /// A negative value means no deadline yet, so the first Update only sets one and does not
        /// flush.
        /// </summary>
        private float nextFlushTime = -1f;

        /// <summary>
        /// Sends one batch now.
        /// </summary>
        public void Dispatch(List<Dictionary<string, object>> stats)
        {
            // Nothing is sent for a null or empty list, so an idle Flush makes no request.
            if (stats == null || stats.Count == 0)
            {
                return;
            }

            ServerConfig.Server server = ServerConfig.activeServer;
            if (server == null)
            {
                // The wrapper has already cleared these stats, so they are lost here rather than
                // kept for later.
                Singleton<Log>.instance.Error("ZTrackDispatcher.Dispatch has no active server, dropping {0} stats", stats.Count);
                return;
            }
            string url = server.baseUrl + "/" + Endpoint;

            // Each stat becomes one element of the JSON array that is posted in the single stats
            // field.
            List<object> list = new List<object>(stats.Count);
            foreach (Dictionary<string, object> stat in stats)
            {
                list.Add(stat);
            }
            Dictionary<string, string> form = new Dictionary<string, string>();
            form[StatsField] = Json.Serialize(list);

            // Kept in a local so that the callback can log the batch size after the request
            // completes.
            int count = stats.Count;
            IWebRequest request = WebService.CreateRequest(url, form, RequestTimeoutSeconds, (sent, response) =>
            {
                // A missing response counts as a refusal and is logged with status 0.
                if (response == null || response.Status != 200)
                {
                    Singleton<Log>.instance.Warning("ZTrackDispatcher: {0} stats refused by url={1}, status={2} error={3}", count, url, response == null ? 0 : response.Status, response == null ? null : response.Error);
                    return;
                }
                Singleton<Log>.instance.Channel(ZTrackPhpWrapper.Channel, "Sent {0} stats to url={1}", count, url);
            });
            if (request == null)
            {
                // The stats are dropped here as well, because the wrapper no longer holds them.
                Singleton<Log>.instance.Error("ZTrackDispatcher.Dispatch could not create a request for url={0}", url);
                return;
            }
            MonoBehaviourSingleton<WebRequestManager>.Singleton.ScheduleRequest(request);
        }

        private void Update()
        {
            // Real time keeps running while Time.timeScale is zero, so flushing goes on while game
            // time is stopped.
            float now = Time.realtimeSinceStartup;
            if (nextFlushTime < 0f)
            {
                nextFlushTime = now + FlushIntervalSeconds;
                return;
            }
            if (now >= nextFlushTime)
            {
                // The next deadline counts from the flushing frame. With a first Update at 2.0 the
                // deadline is 7.0, and a frame at 7.02 flushes and sets 12.02, so the interval
                // drifts by up to one frame.
                nextFlushTime = now + FlushIntervalSeconds;
                ZTrackPhpWrapper.instance.Flush();
            }
        }

        private void OnApplicationPause(bool paused)
        {
            // Only going into pause flushes; resuming does nothing.
            if (paused)
            {
                ZTrackPhpWrapper.instance.Flush();
            }
        }

        private void OnApplicationQuit()
        {
            ZTrackPhpWrapper.instance.Flush();
        }
    }
}
