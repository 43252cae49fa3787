using System;
using System.Collections.Generic;
using System.Text;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino.Performance
{
	/// <summary>
	/// Singleton class that manages the recording and reporting of all markers (defined by the Marker abstract
	/// base class). Because the "using" statement is used with these markers, in order to record a timer,
	/// you must do the following:
	/// 
	/// using (ManualMarker marker = new MyMarkerMethod("markerName", Marker.Lifetime.PerFrame))
	/// {
	///     // This block of code will be timed
	/// }
	/// 
	/// Markers with lifetime PerFrame will be added together with those of the same name. This sum will be
	/// reported at the end of the frame that is was recorded and cleared at the end of every frame.
	/// 
	/// Markers with lifetime Global will be stored in a dictionary; the dictionary key is the marker's name.
	/// Only the most recent time is stored for each marker name. The dictionary is never cleared unless you
	/// call MarkerManager.ClearGlobals().
	/// </summary>
	public class MarkerManager : Singleton<MarkerManager>
	{
		public static string Channel = "MarkerManager";
		const int MaxDebugLogLength = 950; // Technically, MAX LENGTH of log is 1024. Account for null terminator & channel
		const string TitleFormat = "{0} Timers";
		const string EntryFormat = "{0} {1}ms";
		const string LineSeparator = "***********************************";

		Dictionary<string, long> perFrameTimers;
		Dictionary<string, long> globalTimers;
		/// <summary>
		/// Counts reports per name for GlobalAverage only. Global timers are keyed by name alone,
		/// so the same name used with two Global lifetimes overwrites one shared entry.
		/// </summary>
		Dictionary<string, int> markerNameToReportCount;

		public MarkerManager() : base()
		{
			perFrameTimers = new Dictionary<string, long>();
			globalTimers = new Dictionary<string, long>();
			markerNameToReportCount = new Dictionary<string, int>();
		}

		private void RecordGlobalMarker(Marker marker)
		{
			globalTimers[marker.name] = marker.elapsedTime;
		}

		private void RecordAverageMarker(Marker marker)
		{
			// Integer running mean. After two reports averaging 10, a new 13 gives (10 * 2 + 13) /
			// 3 = 11, and the remainder is dropped each time.
			int numReported = 0;
			markerNameToReportCount.TryGetValue(marker.name, out numReported);
			long currentAverage = 0;
			globalTimers.TryGetValue(marker.name, out currentAverage);
			var total = (currentAverage * numReported + marker.elapsedTime);
			var newAverage = total / (numReported + 1);
			markerNameToReportCount[marker.name] = numReported + 1;
			globalTimers[marker.name] = newAverage;
		}

		private void RecordWorstCaseMarker(Marker marker)
		{
			// Starting from 0 works because elapsed times are never negative.
			long eventTime = 0;
			if (globalTimers.ContainsKey(marker.name))
			{
				eventTime = globalTimers[marker.name];
			}
			globalTimers[marker.name] = Math.Max(eventTime, marker.elapsedTime);
		}

		private void RecordBestCaseMarker(Marker marker)
		{
			// The first report of a name is compared with itself, so it becomes the best case as
			// it is.
			long eventTime = marker.elapsedTime;
			if (globalTimers.ContainsKey(marker.name))
			{
				eventTime = globalTimers[marker.name];
			}
			globalTimers[marker.name] = Math.Min(eventTime, marker.elapsedTime);
		}

		private void RecordPerFrameMarker(Marker marker)
		{
			long perFrameTime = 0;
			if (perFrameTimers.ContainsKey(marker.name))
			{
				perFrameTime = perFrameTimers[marker.name];
			}
			perFrameTimers[marker.name] = perFrameTime + marker.elapsedTime;
		}

		private void ReportTimers(string timerName, Dictionary<string, long> timerSet)
		{
			var toReport = new StringBuilder(1024);

			toReport.AppendFormat(TitleFormat, timerName);
			toReport.AppendLine();

			toReport.AppendLine(LineSeparator);

			// Names are sorted so the report order is the same on every run.
			var names = new List<String>(timerSet.Keys);
			names.Sort();

			foreach (string key in names)
			{
				// Keep logging to this stringbuilder until we cross the threshold, and then log and continue.
				if (toReport.Length > MaxDebugLogLength)
				{
					Log.instance.Channel(Channel, toReport.ToString());
					toReport = new StringBuilder();
				}

				// Padding to 30 characters lines up the millisecond column for names up to that
				// length.
				string keyString = key.PadRight(30, ' ');
				toReport.AppendFormat(EntryFormat, keyString, timerSet[key]);
                toReport.AppendLine();
			}

			toReport.AppendLine(LineSeparator);

			Log.instance.Channel(Channel, toReport.ToString());
		}

		public void Record(Marker marker)
		{
			// A null marker is ignored without logging.
			if (marker == null)
			{
				return;
			}

			switch(marker.lifetime)
			{
				case Marker.Lifetime.Global:
					RecordGlobalMarker(marker);
					break;
				case Marker.Lifetime.GlobalAverage:
					RecordAverageMarker(marker);
					break;
				case Marker.Lifetime.GlobalWorstCase:
					RecordWorstCaseMarker(marker);
					break;
				case Marker.Lifetime.GlobalBestCase:
					RecordBestCaseMarker(marker);
					break;
				case Marker.Lifetime.PerFrame:
					RecordPerFrameMarker(marker);
					break;
				default:
					Log.instance.Error("MarkerManager: Unknown marker lifetime={0}", marker.lifetime);
					break;
			}
		}

		public void ReportGlobalTimers()
		{
			ReportTimers("Global", globalTimers);
		}

		public void ReportFrameTimers()
		{
			ReportTimers("Per-Frame", perFrameTimers);
		}

		/// <summary>
		/// Per-frame sums must be reported before this runs, because they are cleared here.
		/// </summary>
		public void OnFrameStarted()
		{
			perFrameTimers.Clear();
		}

		public void ClearGlobals()
		{
			globalTimers.Clear();
			markerNameToReportCount.Clear();
		}
	}
}
