/*
 * Stands in as a crash reporter that only writes its calls to the local log on the
 * LogCrashReporter channel. Init, SetUserMetaData, SetUserId and FilterUrls write only when
 * enabled is set, while Dispose and LeaveBreadcrumb write every time. Nothing is sent anywhere
 * else.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Core.Util;

namespace Wellezo.Casino.Tracking
{
	/// <summary>
	/// Internal crash reporter that does nothing but print Log statements about calls to this class
	/// Use this instead of adding if statements everywhere to conditionally call crash reporter
	/// </summary>
    [CrashReporterAttribute(CrashReporterAttribute.Platform.Editor, CrashReporterAttribute.ReporterType.DeviceLog)]
	[CrashReporterAttribute(CrashReporterAttribute.Platform.iOS, CrashReporterAttribute.ReporterType.DeviceLog)]
	[CrashReporterAttribute(CrashReporterAttribute.Platform.Android, CrashReporterAttribute.ReporterType.DeviceLog)]
	public class LogCrashReporter : IDisposable, ICrashReporter
	{
		public static string Channel = "LogCrashReporter";

		/// <summary>
		/// Only this class can read the flag; callers can set it but not query it.
		/// </summary>
		public bool enabled { private get; set; }

		public LogCrashReporter()
		{
		}

		public void Init()
		{
			if (enabled)
			{
				Singleton<Log>.instance.Channel(Channel, "Called Init on LogCrashReporter");
			}
		}

		public void Dispose()
		{
			Singleton<Log>.instance.Channel(Channel, "Dispose called");
		}

		public void SetUserMetaData(string key, string value)
		{
			if (enabled)
			{
				// Key and value are concatenated into the line as given, so a null shows as empty
				// text.
				Singleton<Log>.instance.Channel(Channel, "Called SetUserMetaData on LogCrashReporter with key=" + key + " and value=" + value);
			}
		}

		public void SetUserMetaData(Dictionary<string,string> metaData)
		{
			if (enabled)
			{
				// Only the fact of the call is logged, not the dictionary's entries.
				Singleton<Log>.instance.Channel(Channel, "Called SetUserMetaData on LogCrashReporter with multiple meta data entries");
			}
		}

		public void SetUserId(string id)
		{
			if (enabled)
			{
				Singleton<Log>.instance.Channel(Channel, "Called SetUserId on LogCrashReporter with UserId=" + id);
			}
		}

		public void FilterUrls(List<string> urls)
		{
			if (enabled)
			{
				// One log line per URL; an empty list writes nothing.
				foreach(string url in urls)
				{
					Singleton<Log>.instance.Channel(Channel, "Filtering url=" + url);
				}
			}
		}

		public void LeaveBreadcrumb(string breadcrumb)
		{
			Singleton<Log>.instance.Channel(Channel, "Called LeaveBreadCrumb on LogCrashReporter");
		}
	}
}
