using System;

namespace Wellezo.Casino.Tracking
{
	/// <summary>
	/// Used to annotate crash reporters for usage in registration with the CrashReporterFactory
	/// </summary>
	[AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
	public class CrashReporterAttribute : Attribute
	{
	    public const string Label = "Casino";

		public enum Platform
		{
			iOS,
			Android,
			Editor,
            Windows
		}

		/// <summary>
		/// useDeviceLog and useOnlineTracker in CrashReporter choose which of these kinds are
		/// created.
		/// </summary>
		public enum ReporterType
		{
			OnlineTracker,
			DeviceLog,
		}

		public readonly ReporterType reporterType;
		public readonly Platform platform;

		/// <summary>
		/// One attribute per platform; AllowMultiple lets a class carry several.
		/// </summary>
		public CrashReporterAttribute(Platform platform, ReporterType reporterType)
		{
			this.platform = platform;
			this.reporterType = reporterType;
		}
	}
}
