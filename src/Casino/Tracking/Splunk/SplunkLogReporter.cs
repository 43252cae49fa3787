/*
 * Collects log lines raised through Log and ships them to the server in PublishLogsRequest
 * batches. Accepted events become LogInstance records on a later frame and queue in memory,
 * spilling to the ObjectCache under one key when memory grows past a lever-set limit. A
 * self-rescheduling loop sends one batch at a time while online, refilling from the cache.
 * Failures requeue the batch, and app pause flushes everything to the cache.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Core.Util;
using Wellezo.Poker.Table.State;
using Log = Wellezo.Casino.Log;

namespace Wellezo.Casino.Tracking.Splunk
{
	[CrashReporterAttribute(CrashReporterAttribute.Platform.iOS, CrashReporterAttribute.ReporterType.OnlineTracker)]
	[CrashReporterAttribute(CrashReporterAttribute.Platform.Windows, CrashReporterAttribute.ReporterType.OnlineTracker)]
	[CrashReporterAttribute(CrashReporterAttribute.Platform.Editor, CrashReporterAttribute.ReporterType.OnlineTracker)]
	[CrashReporterAttribute(CrashReporterAttribute.Platform.Android, CrashReporterAttribute.ReporterType.OnlineTracker)]
	public partial class SplunkLogReporter : IDisposable, ICrashReporter
	{
		public static string Channel = "SplunkLogReporter";

		private static int DefaultMillisecondsBetweenLogSubmissions = 5000;
		private static string MillisecondsBetweenLogSubmissionsKey = "feature.UnifiedClient.MillisecondsBetweenLogSubmissions";
		private static int DefaultMaxLogsPerRequest = 100;
		private static string MaxLogsPerRequestKey = "feature.UnifiedClient.MaxLogsPerRequest";
		private static int DefaultMaxLogsInMemory = 10;
		private static string MaxLogsInMemoryKey = "feature.UnifiedClient.MaxLogsInMemory";
		private static int DefaultMaxLogCacheSize = 1000000;
		private static string MaxLogCacheSizeKey = "feature.UnifiedClient.MaxLogCacheSize";
		private static bool DefaultIncludeStackTrace = true;
		private static string IncludeStackTraceKey = "feature.UnifiedClient.IncludeStackTraceInSplunkLogs";

		private static string LogCacheKey = "splunklogreporter_cached_logs";
		private static string SplunkLoggingEnabledKey = "SplunkLogging";

		/// <summary>
		/// Each setting reads its lever on every access, so lever changes apply on next use;
		/// without a valid CasinoApp the matching default is used.
		/// </summary>
		private int millisecondsBetweenLogSubmissions
		{
			get { return CasinoApp.IsInstanceValid() ? CasinoApp.instance.levers.Get<int>(MillisecondsBetweenLogSubmissionsKey, DefaultMillisecondsBetweenLogSubmissions) : DefaultMillisecondsBetweenLogSubmissions; }
		}
		
		private int maxLogsPerRequest
		{
			get { return CasinoApp.IsInstanceValid() ? CasinoApp.instance.levers.Get<int>(MaxLogsPerRequestKey, DefaultMaxLogsPerRequest) : DefaultMaxLogsPerRequest; }
		}
		
		private int maxLogsInMemory
		{
			get { return CasinoApp.IsInstanceValid() ? CasinoApp.instance.levers.Get<int>(MaxLogsInMemoryKey, DefaultMaxLogsInMemory) : DefaultMaxLogsInMemory; }
		}
		
		private int maxLogCacheSize
		{
			get { return CasinoApp.IsInstanceValid() ? CasinoApp.instance.levers.Get<int>(MaxLogCacheSizeKey, DefaultMaxLogCacheSize) : DefaultMaxLogCacheSize; }
		}
		
		private bool includeStackTrace
		{
			get
			{
				if (!CasinoApp.IsInstanceValid()) 
				{
					return DefaultIncludeStackTrace;
				}
				bool includeStackTraceValue = CasinoApp.instance.levers.Get<bool>(IncludeStackTraceKey, DefaultIncludeStackTrace);
				return includeStackTraceValue;
			}
		}
		
		/// <summary>
		/// The SplunkLogging lever wins when CasinoApp is valid; the value set here is only the
		/// lever's fallback.
		/// </summary>
		public bool enabled
		{
			get
			{
				return CasinoApp.IsInstanceValid() ? CasinoApp.instance.levers.Get<bool>(SplunkLoggingEnabledKey, internalEnabled) : internalEnabled;
			}
			set { internalEnabled = value; }
		}

		private List<PublishLogsRequest.LogInstance> logs;
		/// <summary>
		/// Lines taken by the outstanding request; while non-empty, no new batch is started.
		/// </summary>
		private List<PublishLogsRequest.LogInstance> logsInFlight;
		private bool internalEnabled = false;
		private long handNumber = 0;

		public void Init()
		{
			// enabled is read once here; a lever later turning it off stops the loop at its next
			// round, but turning it back on does not restart it.
			Enable(enabled);
		}

		public void Dispose()
		{
			Singleton<Log>.instance.Channel(Channel, "Dispose called");
			Enable(false);
		}

		private void Enable(bool enabled)
		{
			Singleton<Log>.instance.Channel(Channel, "Enable called, enabled={0}", enabled);
			if (enabled)
			{
				logs = new List<PublishLogsRequest.LogInstance>();
				logsInFlight = new List<PublishLogsRequest.LogInstance>();
				SubscribeToEvents();
				ContinuouslySendLogs();
			} else {
				UnsubscribeFromEvents();
				CasinoUtility.CancelInvokeByRequester(this);
				logs = null;
				logsInFlight = null;
			}
		}

		private void NewHandStarted(long handNumber)
		{
			this.handNumber = handNumber;
		}

		private void UnsubscribeFromEvents()
		{
			Singleton<Log>.instance.InfoLog -= HandleInfoLog;
			Singleton<Log>.instance.ErrorLog -= HandleInfoLog;
			Singleton<Log>.instance.WarningLog -= HandleInfoLog;
			Singleton<Log>.instance.ExceptionLog -= HandleExceptionLog;
			Singleton<Log>.instance.UnhandledExceptionLog -= HandleUnhandledExceptionLog;
			Bootstrap.instance.AppPaused -= HandleAppPaused;
			TableState.NewHandStarted -= NewHandStarted;
		}

		private void SubscribeToEvents()
		{
			// Removing first keeps repeated enabling from attaching each handler twice.
			UnsubscribeFromEvents();
			Singleton<Log>.instance.InfoLog += HandleInfoLog;
			Singleton<Log>.instance.ErrorLog += HandleInfoLog;
			Singleton<Log>.instance.WarningLog += HandleInfoLog;
			Singleton<Log>.instance.ExceptionLog += HandleExceptionLog;
			Singleton<Log>.instance.UnhandledExceptionLog += HandleUnhandledExceptionLog;
			Bootstrap.instance.AppPaused += HandleAppPaused;
			TableState.NewHandStarted += NewHandStarted;
		}

		public void SetUserMetaData(string key, string value) {}
		public void SetUserMetaData(Dictionary<string,string> metaData) {}
		public void SetUserId(string id) {}
		public void FilterUrls(List<string> urls) {}
		public void LeaveBreadcrumb(string breadcrumb) {}

		private void HandleExceptionLog(string channel, System.Exception e, string message)
		{
			// Folds the exception into the text, e.g. message "Load failed" with e.Message
			// "timeout" becomes "Load failed: Exception=timeout", with e.StackTrace as the stack.
			HandleInfoLog(channel, string.Format("{0}: Exception={1}", message, e.Message), e.StackTrace);
		}
		
		private void HandleUnhandledExceptionLog(string channel, System.Exception e, string message)
		{
			HandleInfoLog(channel, string.Format("{0}: UnhandledException={1}", message, e.Message), e.StackTrace);
		}

		private void HandleInfoLog(string channel, string message, string stackTrace)
		{
			if (ShouldSendMessage(channel, message)) {
				// The record is built on a later frame, so user ids, hand number and timeOfLog
				// reflect that frame, not the moment of the log call.
				CasinoUtility.InvokeOnNextFrame(this, () => {
					Auth.Snid snid = GetSn();
					Auth.Uid userId = GetUserId();
					string logType = GetLogTypeFromChannel(channel);
					System.DateTime timeOfLog = System.DateTime.Now;
					DeviceBase deviceBase = DeviceInfo.currentDevice;
					string appVersion = deviceBase.appVersion.ToString();
					string deviceOS = deviceBase.deviceOS;
					long currentHandId = handNumber;
					if (!includeStackTrace) {
						stackTrace = string.Empty;
					}
					PublishLogsRequest.LogInstance logInstance = new PublishLogsRequest.LogInstance(snid, userId, logType, channel, timeOfLog, message, appVersion, deviceOS, currentHandId, stackTrace);
					EnqueueLog(logInstance);
				});
			}
		}
		
		private void ContinuouslySendLogs()
		{
			// Reporting turned off by lever ends the loop here: handlers are removed and no
			// further round is scheduled.
			if (!enabled)
			{
				UnsubscribeFromEvents();
			} else {
				Singleton<Log>.instance.Channel(Channel, "ContinuouslySendLogs called");

				// Only one batch is in flight at a time. A new one starts only after the previous
				// request's handler has cleared logsInFlight. An empty memory queue is no reason to
				// skip the round: the lines may all have gone to the disk cache, which SendLogs reads.
				if (Bootstrap.instance.netReachabilityMonitor.IsOnline() && logsInFlight.Count == 0)
				{
					SendLogs();
				}
			
				// The next round is scheduled even when nothing was sent, e.g. offline or while a
				// batch is outstanding; the default gap is 5000 ms.
				CasinoUtility.InvokeAfterDelay(this, millisecondsBetweenLogSubmissions, () => { ContinuouslySendLogs(); });
			}
		}

		private bool ShouldSendMessage(string channel, string message)
		{
			return !ContainsFilteredContent(channel) && !ContainsFilteredContent(message);
		}

		private bool ContainsFilteredContent(string input)
		{
			if (string.IsNullOrEmpty(input))
			{
				return false;
			}
			// Lines naming the publish request, this reporter's channel or CrashReporter's channel
			// are dropped, which keeps this reporter's own Channel diagnostics out of the queue;
			// null or empty text never filters.
			if (input.Contains(PublishLogsRequest.RequestName) || input.Contains(Channel) || input.Contains(CrashReporter.Channel))
			{
				return true;
			}
			return false;
		}
	
		private void SendLogs()
		{
			Singleton<Log>.instance.Channel(Channel, "SendLogs called");
			
			PublishLogsRequest request = new PublishLogsRequest();
			int logsAdded = 0;
			// Takes up to maxLogsPerRequest lines, oldest first, asking the cache for
			// maxLogsInMemory more each time memory empties; e.g. 4 in memory and plenty cached
			// gives 4 plus 96 from the cache at the default 100.
			while (logsAdded < maxLogsPerRequest)
			{
				PublishLogsRequest.LogInstance log = DequeueLog();
				if (log == null) 
				{
					break;
				}
				// A line that fails the filter is dropped for good and does not count toward the
				// batch size.
				if (ShouldSendMessage(log.logChannel, log.message)) 
				{
					logsAdded++;
					request.AddLog(log);
					logsInFlight.Add(log);
				}
			}
			// With nothing added no request goes out and logsInFlight stays empty, so the next
			// round tries again.
			if (logsAdded > 0)
			{
				request.Send(ValidatePublishLogsResponse, HandleSuccessfulPublishLogsReqeust, HandleFailedPublishLogsRequest);
			}
		}

		private Auth.Snid GetSn()
		{
			// Any missing link from app to user data yields null; LogInstance stores a null snid
			// as 0, which AddLog leaves out.
			if (CasinoApp.instance == null) {
				return null;
			}
			Auth.User user = CasinoApp.instance.user;
			if (user == null) {
				return null;
			}
			Auth.UserData userData = user.userData;
			if (userData == null) {
				return null;
			}
			return userData.snid;
		}

		private Auth.Uid GetUserId()
		{
			if (CasinoApp.instance == null) {
				return null;
			}
			Auth.User user = CasinoApp.instance.user;
			if (user == null) {
				return null;
			}
			Auth.UserData userData = user.userData;
			if (userData == null) {
				return null;
			}
			return userData.uid;
		}

		private string GetLogTypeFromChannel(string channel)
		{
			// Exact, case-sensitive matches only, so a channel such as "Error" falls through to
			// debug.
			if (channel == "ERROR" || channel == "EXCEPTION" || channel == "UnhandledException") 
			{
				return "error";
			} 
			else if (channel == "WARNING") 
			{
				return "warning";
			}
			else
			{
				return "debug";
			}
		}
		private void HandleAppPaused()
		{
			CacheAllLogs();
		}

		private void CacheAllLogs()
		{
			// Both lists go to one cache key and are cleared, so an outstanding request's failure
			// handler later finds nothing to requeue.
			ObjectCache.CacheObjects<PublishLogsRequest.LogInstance>(LogCacheKey, logsInFlight, maxLogCacheSize);
			ObjectCache.CacheObjects<PublishLogsRequest.LogInstance>(LogCacheKey, logs, maxLogCacheSize);
			logs.Clear();
			logsInFlight.Clear();
		}

		private void EnqueueLog(PublishLogsRequest.LogInstance logInstance)
		{
			logs.Add(logInstance);
			// The in-flight batch counts toward the limit; e.g. at the default 10, with 3 in
			// flight and 7 queued, adding an eighth makes 11, so all 8 queued lines go to the
			// cache.
			if (logs.Count + logsInFlight.Count > maxLogsInMemory)
			{
				ObjectCache.CacheObjects(LogCacheKey, logs, maxLogCacheSize);
				logs.Clear();
			}
		}

		private PublishLogsRequest.LogInstance DequeueLog()
		{
			if (logs.Count == 0)
			{
				logs = ObjectCache.RetrieveCachedObjects<PublishLogsRequest.LogInstance>(LogCacheKey, maxLogsInMemory);
			}
			if (logs.Count == 0)
			{
				return null;
			}
			PublishLogsRequest.LogInstance log = logs[0];
			logs.RemoveAt(0);
			return log;
		}
		
		private void HandleFailedPublishLogsRequest(AjaxResponse response)
		{
			Singleton<Log>.instance.Channel(Channel, "Failed sending log publish request");
			// Requeueing happens while logsInFlight still holds the batch, so spills come early;
			// e.g. 5 in flight and 6 queued: the first requeue makes 7 + 5 = 12 > 10 and sends 7
			// to the cache.
			for (int i = 0; i < logsInFlight.Count; ++i)
			{
				EnqueueLog(logsInFlight[i]);
			}
			logsInFlight.Clear();
		}
		
		private void HandleSuccessfulPublishLogsReqeust(AjaxResponse response)
		{
			// Clearing is all that is needed for the loop's next round to send again.
			logsInFlight.Clear();
		}
	}
}
