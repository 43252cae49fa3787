/*
 * Builds one server request that carries a batch of log lines. Callers turn each LogInstance into
 * a dictionary of short keys with AddLog or AddLogs. Send attaches the whole list as the "logs"
 * parameter just before handing off to the base AjaxRequest, so lines must be added before Send.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino.Network;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Casino.Tracking.Splunk
{
	public class PublishLogsRequest : AjaxRequest
	{
		public static string RequestName = "Log_PublishLogs";
		
		// keys
		private static string SocialNetworkKey = "sn";
		private static string UserIdKey = "uid";
		private static string LogTypeKey = "t";
		private static string LogChannelKey = "c";
		private static string AppVersionKey = "av";
		private static string TimestampKey = "s";
		private static string HandId = "h";
		private static string DeviceTypeKey = "dt";
		private static string DeviceOsKey = "os";
		private static string MessageKey = "m";
		private static string StackTraceKey = "st";
		
		private List<Dictionary<string, object>> logs;
		
		[Serializable]
		public class LogInstance
		{
			public int sn;
			public string uid;
			public string logType;
			public string logChannel;
			public DateTime timeOfLog;
			public string message;
			public string appVersion;
			public string deviceOS;
			public long handId;
			public string stackTrace;

			public LogInstance()
			{}
			
			/// <summary>
			/// Strips NUL characters from every string field, e.g. message "a\0b" is stored as
			/// "ab"; a null snid becomes 0 and a null uid stays null.
			/// </summary>
			public LogInstance(Auth.Snid sn, Auth.Uid uid, string logType, string logChannel, DateTime timeOfLog, string message, string appVersion, string deviceOS, long handId, string stackTrace)
			{
				this.sn = sn == null ? 0 : sn.rawValue;
				this.uid = uid == null ? null : uid.rawValue;
				this.timeOfLog = timeOfLog;
				this.handId = handId;
				if (logType != null)
				{
					logType = logType.Replace("\0", String.Empty);
				}
				this.logType = logType;
				if (logChannel != null)
				{
					logChannel = logChannel.Replace("\0", String.Empty);
				}
				this.logChannel = logChannel;
				if (message != null)
				{
					message = message.Replace("\0", String.Empty);
				}
				this.message = message;
				if (appVersion != null)
				{
					appVersion = appVersion.Replace("\0", String.Empty);
				}
				this.appVersion = appVersion;
				if (deviceOS != null)
				{
					deviceOS = deviceOS.Replace("\0", String.Empty);
				}
				this.deviceOS = deviceOS;
				if (stackTrace != null)
				{
					stackTrace = stackTrace.Replace("\0", String.Empty);
				}
				this.stackTrace = stackTrace;
			}
		}
	
		public PublishLogsRequest() : base(RequestName)
		{
			logs = new List<Dictionary<string, object>>();
		}

		public override void Send (AjaxResponseDataValidator validator, AjaxResponseHandler onSuccess, AjaxResponseHandler onFailure)
		{
			FinalizeLogs();
			base.Send (validator, onSuccess, onFailure);
		}

		public void AddLogs(List<LogInstance> logList)
		{
			foreach (LogInstance logInstance in logList)
			{
				AddLog(logInstance);
			}
		}
		
		public void AddLog(LogInstance logInstance)
		{
			Dictionary<string, object> log = new Dictionary<string, object>();
			// A zero sn and a null uid are left out of the dictionary; every other key is always
			// written, even when its value is null.
			if (logInstance.sn != 0)
			{
				log.Add(SocialNetworkKey, logInstance.sn);
			}
			if (logInstance.uid != null)
			{
				log.Add(UserIdKey, logInstance.uid);
			}
			// "s" holds the line's age in whole seconds at the moment AddLog runs, not its time of
			// day; e.g. a line logged 7.9 s earlier gives 7, since the cast truncates.
			long handTimestampSeconds = (long)(DateTime.Now - logInstance.timeOfLog).TotalSeconds;
			// The device type is read from the current device when AddLog runs, not stored in the
			// LogInstance.
			string deviceType = DeviceInfo.currentDevice.platformId.ToString();
			log.Add(LogTypeKey, logInstance.logType);
			log.Add(LogChannelKey, logInstance.logChannel);
			log.Add(AppVersionKey, logInstance.appVersion);
			log.Add(DeviceOsKey, logInstance.deviceOS);
			log.Add(DeviceTypeKey, deviceType);
			log.Add(TimestampKey, handTimestampSeconds);
			log.Add(HandId, logInstance.handId);
			log.Add(MessageKey, logInstance.message);
			log.Add(StackTraceKey, logInstance.stackTrace);
			logs.Add(log);
		}
		
		private void FinalizeLogs()
		{
			AddParameter("logs", logs);
		}
	}
}
