/*
 * Base class for HTTP requests to the active server. Send starts an optional timing marker, lets
 * the subclass fill the query and post dictionaries through AssembleParameters, then SendInternal
 * builds an escaped URL and schedules either a GET or a request that carries the post parameters.
 * OnResponse treats only status 200 as success and retries failures after a growing delay, up to a
 * configured count. It then stops the marker and hands the status and body to the subclass's
 * HandleRawResponse. Cancel and Dispose only set flags and cancel pending delayed calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Wellezo.Casino.Performance;
using Wellezo.Casino.Utility;
using Wellezo.Zdk;

namespace Wellezo.Casino.Network
{
    /// <summary>
    /// Subclasses implement AssembleParameters, which only Send calls, and HandleRawResponse, which
    /// receives the final outcome once a 200 arrives or retries run out.
    /// </summary>
    public abstract class ServerRequest : IDisposable
    {
        protected bool isDisposed = false;

        public bool enableManualMarker = false;
        public string manualMarkerName;

        private const long DefaultInitialBackoffInMilliseconds = 100;
        private const int DefaultBackoffMultiplier = 1;
        private const int DefaultMaximumRetries = 3;
        private const bool DefaultAutomaticallyRetry = true;
        /// <summary>
        /// Passed as the timeout argument of every WebService.CreateRequest call; nothing in this
        /// class changes it.
        /// </summary>
        private float timeoutInternal = 15f;
        protected long initialBackoffInMilliseconds = DefaultInitialBackoffInMilliseconds;
        protected int backoffMultiplier = DefaultBackoffMultiplier;
        protected int maximumRetries = DefaultMaximumRetries;
        protected bool automaticallyRetry = DefaultAutomaticallyRetry;

        private ManualMarker serverRequestPerformanceMarker = null;
        public long serverRequestElapsedTime = 0;
        public const string Channel = "WWW";

        protected bool isCanceled;

        /// <summary>
        /// Each key holds one value: AddQueryParameter keeps the first value and ignores later
        /// ones.
        /// </summary>
        private Dictionary<string, object> queryParameters;
        private Dictionary<string, object> postParameters;

        /// <summary>
        /// Wait before the next retry; it starts at the initial backoff and is multiplied by
        /// backoffMultiplier each time a retry is scheduled.
        /// </summary>
        private long currentTimeoutInMilliseconds;
        /// <summary>
        /// Counts retries already scheduled; it is never reset, so one request object gets at most
        /// maximumRetries retries over its life.
        /// </summary>
        private uint retryCount;

        protected ServerRequest() : this(ServerConfig.activeServer.baseUrl)
        {
        }

        protected ServerRequest(string baseUrl)
        {
            this.baseUrl = baseUrl;
            queryParameters = new Dictionary<string, object>();
            postParameters = new Dictionary<string, object>();

            // Each setting is read from CasinoApp's levers, with the matching constant passed as
            // the default.
            initialBackoffInMilliseconds = CasinoApp.instance.levers.Get<long>("feature.UnifiedClient.defaultEpInitialBackoffInMilliseconds", DefaultInitialBackoffInMilliseconds);
            backoffMultiplier = CasinoApp.instance.levers.Get<int>("feature.UnifiedClient.defaultEpBackoffMultiplier", DefaultBackoffMultiplier);
            maximumRetries = CasinoApp.instance.levers.Get<int>("feature.UnifiedClient.defaultEpMaximumRetries", DefaultMaximumRetries);
            automaticallyRetry = CasinoApp.instance.levers.Get<bool>("feature.UnifiedClient.defaultEpAutomaticallyRetry", DefaultAutomaticallyRetry);

            currentTimeoutInMilliseconds = initialBackoffInMilliseconds;
        }

        public delegate void ServerRequestResponseHandler(bool successful, int errorCode, byte[] rawData);

        public string baseUrl { get; protected set; }

        protected abstract void AssembleParameters();

        protected abstract void HandleRawResponse (bool success, int errorCode, byte[] rawData);

        public IEnumerable<KeyValuePair<string, object>> GetQueryParameters()
        {
            foreach (var param in queryParameters)
            {
                yield return param;
            }
        }

        public IEnumerable<KeyValuePair<string, object>> GetPostParameters()
        {
            foreach (var param in postParameters)
            {
                yield return param;
            }
        }

        /// <summary>
        /// Assigns only these four fields, so currentTimeoutInMilliseconds keeps the value set from
        /// the levers in the constructor.
        /// </summary>
        public void SetBackoff(long initialBackoffInMilliseconds, int backoffMultiplier = DefaultBackoffMultiplier, int maximumRetries = DefaultMaximumRetries, bool automaticallyRetry = DefaultAutomaticallyRetry)
        {
            this.initialBackoffInMilliseconds = initialBackoffInMilliseconds;
            this.backoffMultiplier = backoffMultiplier;
            this.maximumRetries = maximumRetries;
            this.automaticallyRetry = automaticallyRetry;
        }

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
        }

        // NOTE: We're exceptionally simple in our dispose pattern here; if you need more complicated behavior, 
        // -please- look up the dispose pattern in MSDN... first. This will also probably require you to add 
        // your own thread checking and resource cleanup logic in.
        protected virtual void Dispose(bool disposing)
        {
            // Makes a second Dispose a no-op.
            if (isDisposed)
            {
                return;
            }

            // cancel any existing requests
            Cancel();

            // this will cause any calls to `InvokeXX` to be aborted
            CasinoUtility.CancelInvokeByRequester(this);

            isDisposed = true;
        }

        #endregion Dispose

        #region Send

        /// <summary>
        /// Only sets a flag. The in-flight web request and any scheduled retry keep running;
        /// EPRequest.HandleRawResponse checks the flag and drops the result, and Dispose also
        /// cancels delayed retries.
        /// </summary>
        public void Cancel()
        {
            isCanceled = true;
        }

        /// <summary>
        /// The marker starts before anything is sent. AssembleParameters runs only here, so retries
        /// through SendInternal reuse the filled dictionaries instead of adding keys a second time.
        /// </summary>
        public virtual void Send()
        {
            StartRequestMarker();
            AssembleParameters();
            SendInternal();
        }

        internal void SendInternal()
        {
            var url = BuildUrl();
            var paramsList = BuildParamList();

            IWebRequest request = null;
            // A non-empty post dictionary selects the overload that carries the body; otherwise an
            // explicit GET is built. Both route the result to OnResponse.
            if (HasPostParameters())
            {
                request = WebService.CreateRequest(url, paramsList, (float) this.timeoutInternal, OnResponse);
            }
            else
            {
                request = WebService.CreateRequest(method: "GET", url: url, timeout: (float) this.timeoutInternal, doneAction: OnResponse);
            }

            Singleton<Log>.instance.Channel(Channel, "Queuing url={0}", baseUrl);

            // Verify that the WebRequestManager singleton isn't null before we try scheduling a new request.
            if (MonoBehaviourSingleton<WebRequestManager>.Singleton != null)
            {
                // When the manager singleton is null, nothing is scheduled, OnResponse never runs
                // and no callback fires.
                MonoBehaviourSingleton<WebRequestManager>.Singleton.ScheduleRequest(request);
            }
        }

        /// <summary>
        /// Builds the url using base url and query parameters.
        /// </summary>
        /// <returns>Formatted url.</returns>
        protected virtual string BuildUrl()
        {
            // Stays true until the first pair is written, giving '?' before the first pair and '&'
            // before the rest. For example, baseUrl "h/ep.php" with cmd=spin and v="1 2" gives
            // "h/ep.php?cmd=spin&v=1%202", with pairs in dictionary enumeration order.
            bool addDelimiter = true;
            var urlBuilder = new StringBuilder(baseUrl);
            
            foreach (var field in GetQueryParameters())
            {
                if (addDelimiter){
                    urlBuilder.Append("?");
                } else {
                    urlBuilder.Append("&");
                }

                if(field.Key == null) {
                    Singleton<Log>.instance.Error("field.Key null for baseUrl={0} in ServerRequest.cs", baseUrl);
                    return String.Empty;
                }
                // A null value aborts the whole URL, and an empty string is returned rather than a
                // partial one.
                if(field.Value == null) {
                    Singleton<Log>.instance.Error("field.Value null for baseUrl={0} in ServerRequest.cs", baseUrl);
                    return String.Empty;
                }

                // EscapeDataString percent-encodes reserved characters such as '&', '=' and
                // spaces, so keys and values can't break the pair structure.
                urlBuilder.Append(Uri.EscapeDataString(field.Key));
                urlBuilder.Append("=");
                urlBuilder.Append(Uri.EscapeDataString(field.Value.ToString()));
                addDelimiter = false;
            }

            return urlBuilder.ToString();
        }

        internal Dictionary<string, string> BuildParamList()
        {
            var paramsList = new Dictionary<string, string>();

            foreach (var field in GetPostParameters())
            {
                // string.Format turns a null value into an empty string instead of throwing. Add
                // cannot hit a duplicate, because the keys come from a dictionary.
                paramsList.Add(field.Key, string.Format("{0}", field.Value));
            }

            return paramsList;
        }

        #endregion Send

        #region Response

        private void OnResponse(IWebRequest request, IWebResponse response)
        {
            // With no response object there is no retry and no HandleRawResponse call, and the
            // marker is left running.
            if(response == null){
                Singleton<Log>.instance.Error("ServerRequest.OnResponse called with invalid response parameter, aborting");
                return;
            }
            // Only HTTP 200 counts as success; any other status, other 2xx codes included, is a
            // failure and a retry candidate.
            bool success = (response.Status == 200);
            if (!success)
            {
                Singleton<Log>.instance.Channel(Channel, "Failed on request to url={0}. StatusCode={1}. Error={2}.", baseUrl, response.Status, response.Error);
                WebService.DiagnoseRequestResponse(request, response, false, (display) => Singleton<Log>.instance.Channel(Channel, display));
            }

            // should we retry the request?
            if (!success && automaticallyRetry && retryCount < maximumRetries)
            {
                // Reached only while retryCount is below maximumRetries. The uint and int are
                // compared as long, so a zero or negative maximum disables retrying.
                Singleton<Log>.instance.Channel(Channel, "Retrying request, url={0} retry={1} of max={2}", baseUrl, retryCount, maximumRetries);
                // The delay is read now, before the multiply below, and the callback goes through
                // SendInternal, so parameters aren't reassembled and the marker keeps running.
                // With an initial delay of 100 ms, a multiplier of 2 and a maximum of 3, the waits
                // are 100, 200 and 400 ms, and the fourth failure falls through to
                // HandleRawResponse.
                CasinoUtility.InvokeAfterDelay(this, currentTimeoutInMilliseconds, () => {
                    SendInternal();
                });

                currentTimeoutInMilliseconds *= backoffMultiplier;
                ++retryCount;

                return;
            }

            // we're done, so stop the request marker
            StopRequestMarker();

            // Runs at most once per Send, after the last attempt, with the HTTP status as
            // errorCode and a body that may be null or empty.
            HandleRawResponse(success, response.Status, response.Bytes);
        }

        #endregion Response

        #region Helpers

        /// <summary>
        /// SendInternal checks this to choose between the GET and the post-body request.
        /// </summary>
        public bool HasPostParameters()
        {
            return postParameters.Count > 0;
        }

        /// <summary>
        /// First value wins: a key added earlier keeps its value, and later attempts only log a
        /// warning.
        /// </summary>
        protected void AddQueryParameter(string key, object val)
        {
            bool containsKey = queryParameters.ContainsKey(key);
            if (containsKey == false)
            {
                queryParameters[key] = val;
            }
            else
            {
                Singleton<Log>.instance.Warning("Error adding query parameter. Key: {0} already has a value. Not overwriting.", key);
            }
        }

        protected void AddPostParameter(string key, object val)
        {
            bool containsKey = postParameters.ContainsKey(key);
            if (containsKey == false)
            {
                postParameters[key] = val;
            }
            else
            {
                Singleton<Log>.instance.Warning("Error adding post parameter. Key: {0} already has a value. Not overwriting.", key);
            }
        }

        #endregion Helpers

        protected void StartRequestMarker ()
        {
            // Timing is opt-in and needs both enableManualMarker and a non-empty manualMarkerName;
            // otherwise serverRequestElapsedTime keeps its previous value.
            if (this.enableManualMarker == false || this.manualMarkerName == null || this.manualMarkerName == string.Empty)
            {
                return;
            }
            
            this.serverRequestPerformanceMarker = new ManualMarker(this.manualMarkerName, Marker.Lifetime.Global);
            if (this.serverRequestPerformanceMarker != null)
            {
                this.serverRequestPerformanceMarker.ResetTimer ();
                this.serverRequestPerformanceMarker.StartTimer ();
            }
        }

        protected void StopRequestMarker ()
        {
            if (this.serverRequestPerformanceMarker != null)
            {
                this.serverRequestPerformanceMarker.StopTimer();
                // Called only from OnResponse after the final attempt, so the elapsed time spans
                // all retries and backoff waits.
                this.serverRequestElapsedTime = this.serverRequestPerformanceMarker.elapsedTime;
                this.serverRequestPerformanceMarker.Dispose();
                this.serverRequestPerformanceMarker = null;
            }
        }
    }
}
